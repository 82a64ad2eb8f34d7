/*
 * Sends service commands to a device over an SDCP TCP connection, covering firmware upgrade steps,
 * the real-time clock and version queries. Each method prepares the caller's packet with setupVma
 * and clearContainer and encodes one command through a VmaContainer created from it. It then sends
 * the packet and, except for the restart command, receives into the same packet. Methods return
 * only a status code and extract nothing from the reply, so any reply data must be taken from the
 * packet by the caller.
 */
namespace MonitorNetwork
{
    public class VmaServiceCommand
    {
        /// <summary>
        /// These are the same three status values as in VmaAdjustmentCommand. NO_ERROR is 0x20, so
        /// success is not zero.
        /// </summary>
        public const int NO_ERROR   = 0x20;
        public const int SEND_ERROR = 0x21;
        public const int RECV_ERROR = 0x22;

        /// <summary>
        /// no is passed unchanged to serviceUpgradeChunk. Each call makes one request and waits for
        /// one reply, so sending several chunks takes one call per chunk.
        /// </summary>
        public int sendUpgradeChunk(int no, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.serviceUpgradeChunk(no);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// size is handed to serviceUpgradeKernel as given, and no check against zero or negative
        /// values happens here.
        /// </summary>
        public int sendUpgradeKernel(int size, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.serviceUpgradeKernel(size);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Same exchange as sendUpgradeKernel, with size encoded by serviceUpgradeFPGA instead.
        /// </summary>
        public int sendUpgradeFPGA(int size, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.serviceUpgradeFPGA(size);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// No reply is awaited, so NO_ERROR only means the packet was sent. This method never
        /// returns RECV_ERROR.
        /// </summary>
        public int sendUpgradeRestart(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.serviceUpgradeRestart();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// The packet is passed without ref, unlike every other method in both classes, so this
        /// method cannot rebind the caller's variable. Otherwise the exchange matches the others.
        /// </summary>
        public int sendserviceGetRTC(ref SdcpTcp sdcpTcp, SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.serviceGetRTC();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Returns only a status. Nothing here decodes the version, so the caller must read it from
        /// sdcpPacket after NO_ERROR.
        /// </summary>
        public int sendGetControlSoftwareVersion(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.GetControlSoftwareVersion();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Same exchange as sendGetControlSoftwareVersion, encoding GetKernelVersion instead.
        /// </summary>
        public int sendGetKernelVersion(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.GetKernelVersion();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Same exchange as sendGetControlSoftwareVersion, encoding GetFPGA1Version instead.
        /// </summary>
        public int sendGetFPGA1Version(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.GetFPGA1Version();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Same exchange as sendGetControlSoftwareVersion, encoding GetFPGA2Version instead.
        /// </summary>
        public int sendGetFPGA2Version(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.GetFPGA2Version();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Same exchange as sendGetControlSoftwareVersion, encoding GetFPGACoreVersion instead.
        /// </summary>
        public int sendGetFPGACoreVersion(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.GetFPGACoreVersion();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }
    }
}
