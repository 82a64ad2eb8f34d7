/*
 * Builds adjustment commands for the device and exchanges them over SDCP TCP connections, one
 * request and one reply per unit. Every method prepares the supplied packet with setupVma and
 * clearContainer, has a VmaContainer created from that packet encode one jig command, then sends
 * the packet and receives into the same packet. Results come back as one of three status codes
 * rather than exceptions. Overloads taking arrays drive exactly four connection and packet pairs
 * in three phases: encode all, send all, then receive all.
 */
using System;

namespace MonitorNetwork
{
    public class VmaAdjustmentCommand
    {
        /// <summary>
        /// Status codes returned by every method. NO_ERROR is 0x20, not zero, so callers must
        /// compare against these constants instead of testing for zero. VmaServiceCommand defines
        /// the same three values.
        /// </summary>
        public const int NO_ERROR   = 0x20;
        public const int SEND_ERROR = 0x21;
        public const int RECV_ERROR = 0x22;

        /// <summary>
        /// Single-connection form. The receive is attempted only after a successful send, and
        /// receivePacket is handed the same packet used for the request. A failed send returns
        /// SEND_ERROR at once.
        /// </summary>
        public int sendAdjustmentMode(byte md, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            // setupVma and clearContainer run before createVmaContainer on every call. The same
            // order appears in every method of both classes, so keep it when adding a command.
            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigAdjMode(md);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Four-unit form. sdcpTcp and sdcpPacket must each hold at least four elements, with index
        /// i of one paired with index i of the other. Shorter arrays throw
        /// IndexOutOfRangeException, and extra elements are ignored.
        /// </summary>
        public int sendAdjustmentMode(byte md, ref SdcpTcp[] sdcpTcp, ref SdcpPacket[] sdcpPacket)
        {
            int i;
            bool stat = false;

            // All four requests are encoded before anything is sent, so a later send failure
            // leaves every packet already built.
            for (i = 0; i < 4; i++)
            {
                sdcpPacket[i].setupVma();
                sdcpPacket[i].clearContainer();

                VmaContainer vmaContainer = sdcpPacket[i].createVmaContainer();
                vmaContainer.jigAdjMode(md);
            }

            // Sends stop at the first failure. If unit 2 fails, units 0 and 1 have been sent, unit
            // 3 has not, and no reply is read from any unit. The return value does not say which
            // index failed.
            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].sendPacket(sdcpPacket[i]);
                if (stat == false) return (SEND_ERROR);
            }

            // Receiving starts only after all four sends succeed, so every unit has its request
            // before any reply is awaited. The first failed receive returns RECV_ERROR and leaves
            // the later units' replies unread.
            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].receivePacket(sdcpPacket[i]);
                if (stat == false) return (RECV_ERROR);
            }

            return (NO_ERROR);
        }

        /// <summary>
        /// Same single exchange as sendAdjustmentMode, except that md is encoded by
        /// jigServiceAdjMode.
        /// </summary>
        public int sendServiceAdjustmentMode(byte md, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigServiceAdjMode(md);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Four-unit version with the same encode, send and receive phases and early returns as the
        /// array overload of sendAdjustmentMode.
        /// </summary>
        public int sendServiceAdjustmentMode(byte md, ref SdcpTcp[] sdcpTcp, ref SdcpPacket[] sdcpPacket)
        {
            int i;
            bool stat = false;

            for (i = 0; i < 4; i++)
            {
                sdcpPacket[i].setupVma();
                sdcpPacket[i].clearContainer();

                VmaContainer vmaContainer = sdcpPacket[i].createVmaContainer();
                vmaContainer.jigServiceAdjMode(md);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].sendPacket(sdcpPacket[i]);
                if (stat == false) return (SEND_ERROR);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].receivePacket(sdcpPacket[i]);
                if (stat == false) return (RECV_ERROR);
            }

            return (NO_ERROR);
        }

        /// <summary>
        /// Same single exchange as sendAdjustmentMode, with md encoded by jigUfAdjMode.
        /// </summary>
        public int sendUfAdjMode(byte md, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfAdjMode(md);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Four-unit version of sendUfAdjMode. Every unit receives the same md, and the same
        /// array-length rule and early returns apply.
        /// </summary>
        public int sendUfAdjMode(byte md, ref SdcpTcp[] sdcpTcp, ref SdcpPacket[] sdcpPacket)
        {
            int i;
            bool stat = false;

            for (i = 0; i < 4; i++)
            {
                sdcpPacket[i].setupVma();
                sdcpPacket[i].clearContainer();

                VmaContainer vmaContainer = sdcpPacket[i].createVmaContainer();
                vmaContainer.jigUfAdjMode(md);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].sendPacket(sdcpPacket[i]);
                if (stat == false) return (SEND_ERROR);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].receivePacket(sdcpPacket[i]);
                if (stat == false) return (RECV_ERROR);
            }

            return (NO_ERROR);
        }

        /// <summary>
        /// h and v are passed unchanged to jigUfPos, and no range check is made here.
        /// </summary>
        public int sendUfPos(Int32 h, Int32 v, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfPos(h, v);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        public int sendUfTarget(ref Int32 x3, ref Int32 y3, ref Int32 Y, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfTarget(x3, y3, Y);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        public int sendUfMeas(ref Int32 x3, ref Int32 y3, ref Int32 Y, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfMeas(x3, y3, Y);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Takes no values, because jigUfCalcMatrix encodes a command without arguments. Only the
        /// status of the exchange is returned.
        /// </summary>
        public int sendUfCalcMatrix(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfCalcMatrix();

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Unlike the other methods, this one sends and receives unconditionally and decodes the
        /// offsets before checking either result. Reading the three values before any return
        /// assigns the out parameters on every path, as C# requires. On failure they hold whatever
        /// jigGetProbeOffset reads from the container.
        /// </summary>
        public int sendGetProbeOffset(ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket, out Int32 offset_x, out Int32 offset_y, out Int32 offset_Y)
        {
            bool stat, stat1;
            stat = stat1 = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigGetProbeOffset();

            // receivePacket runs even when sendPacket has failed.
            stat1 = sdcpTcp.sendPacket(sdcpPacket);
            stat = sdcpTcp.receivePacket(sdcpPacket);

            // The out overload of jigGetProbeOffset reads from the container created before the
            // exchange, not from a new one made by createVmaContainer.
            vmaContainer.jigGetProbeOffset(out offset_x, out offset_y, out offset_Y);

            // A send failure is reported first, so if both steps fail the result is SEND_ERROR.
            if (stat1 == false) return (SEND_ERROR);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        public int sendUfProbeSensePos(Int32 pos_x, Int32 pos_y, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfProbeSensePos(pos_x, pos_y);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// Each unit gets its own position: pos_x[i] and pos_y[i] go to sdcpPacket[i]. Both
        /// coordinate arrays therefore also need at least four entries.
        /// </summary>
        public int sendUfProbeSensePos(Int32 []pos_x, Int32 []pos_y, ref SdcpTcp[] sdcpTcp, ref SdcpPacket[] sdcpPacket)
        {
            int i;
            bool stat = false;

            for (i = 0; i < 4; i++)
            {
                sdcpPacket[i].setupVma();
                sdcpPacket[i].clearContainer();

                VmaContainer vmaContainer = sdcpPacket[i].createVmaContainer();
                vmaContainer.jigUfProbeSensePos(pos_x[i], pos_y[i]);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].sendPacket(sdcpPacket[i]);
                if (stat == false) return (SEND_ERROR);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].receivePacket(sdcpPacket[i]);
                if (stat == false) return (RECV_ERROR);
            }

            return (NO_ERROR);
        }

        public int sendUfProbeSenseSize(Int32 width, Int32 height, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfProbeSenseSize(width, height);

            stat = sdcpTcp.sendPacket(sdcpPacket);
            if (stat == false) return (SEND_ERROR);

            stat = sdcpTcp.receivePacket(sdcpPacket);
            if (stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// width[i] and height[i] go to unit i, so all four arrays need four or more entries. The
        /// phases and early returns match the other array overloads.
        /// </summary>
        public int sendUfProbeSenseSize(int []width, int []height, ref SdcpTcp[] sdcpTcp, ref SdcpPacket[] sdcpPacket)
        {
            int i;
            bool stat = false;

            for (i = 0; i < 4; i++)
            {
                sdcpPacket[i].setupVma();
                sdcpPacket[i].clearContainer();

                VmaContainer vmaContainer = sdcpPacket[i].createVmaContainer();
                vmaContainer.jigUfProbeSenseSize(width[i], height[i]);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].sendPacket(sdcpPacket[i]);
                if (stat == false) return (SEND_ERROR);
            }

            for (i = 0; i < 4; i++)
            {
                stat = sdcpTcp[i].receivePacket(sdcpPacket[i]);
                if (stat == false) return (RECV_ERROR);
            }

            return (NO_ERROR);
        }

        /// <summary>
        /// The byte parameter is named stat, so the transfer result uses the local o_stat to avoid
        /// the clash.
        /// </summary>
        public int sendUfProbeSense(byte stat, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool o_stat = false;

            sdcpPacket.setupVma();
            sdcpPacket.clearContainer();

            VmaContainer vmaContainer = sdcpPacket.createVmaContainer();
            vmaContainer.jigUfProbeSense(stat);

            o_stat = sdcpTcp.sendPacket(sdcpPacket);
            if (o_stat == false) return (SEND_ERROR);

            o_stat = sdcpTcp.receivePacket(sdcpPacket);
            if (o_stat == false) return (RECV_ERROR);

            return (NO_ERROR);
        }

        /// <summary>
        /// stat[i] supplies the value for unit i, so stat must have at least four elements, like
        /// the connection and packet arrays.
        /// </summary>
        public int sendUfProbeSense(byte []stat, ref SdcpTcp[] sdcpTcp, ref SdcpPacket[] sdcpPacket)
        {
            int i;
            bool o_stat = false;

            for (i = 0; i < 4; i++)
            {
                sdcpPacket[i].setupVma();
                sdcpPacket[i].clearContainer();

                VmaContainer vmaContainer = sdcpPacket[i].createVmaContainer();
                vmaContainer.jigUfProbeSense(stat[i]);
            }

            for (i = 0; i < 4; i++)
            {
                o_stat = sdcpTcp[i].sendPacket(sdcpPacket[i]);
                if (o_stat == false) return (SEND_ERROR);
            }

            for (i = 0; i < 4; i++)
            {
                o_stat = sdcpTcp[i].receivePacket(sdcpPacket[i]);
                if (o_stat == false) return (RECV_ERROR);
            }

            return (NO_ERROR);
        }        
    }
}
