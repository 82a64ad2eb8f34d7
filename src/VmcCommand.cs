/*
 * Turns text commands into request packets, sends them to a device over a caller-supplied TCP link
 * or as a UDP broadcast, and reads back the reply. Each sendCommand overload joins its words with
 * spaces into the container of the shared SdcpPacket, sends the packet, and waits for the reply in
 * that same packet. It then returns a container built from that reply, or null. The two STATget
 * helpers build on sendCommand and read the reply length from byte 12 of the packet.
 * getSTATgetData keeps re-asking until it gets a number or IsCommuniceteContinue is cleared. One
 * lock object serializes these exchanges, and because C# locks are reentrant the helpers can call
 * sendCommand while holding it.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MonitorNetwork
{
    public class VmcCommand
    {
        public const int NO_ERROR = 32;
        public const int RECV_ERROR = 34;
        public const int SEND_ERROR = 33;
        /// <summary>
        /// Serializes exchanges made through this instance, so one thread's request and reply in
        /// the packet are not overwritten by another thread's.
        /// </summary>
        private object sync_vmc_object;
        /// <summary>
        /// Retry flag that getSTATgetData checks before each attempt; it starts as true.
        /// </summary>
        private bool is_get_continue;
        private const string VMC_CMM_GET = "STATget";

        public VmcCommand()
        {
            is_get_continue = true;
            sync_vmc_object = new object();
        }

        public bool IsCommuniceteContinue
        {
            get { return is_get_continue; }
            set { is_get_continue = value; }
        }


        /// <summary>
        /// Sends "category cmd" and returns the reply as a container. Returns null when the send
        /// fails or, after a successful send, the receive fails. The reply overwrites the request
        /// in sdcpPacket.
        /// </summary>
        public VmcContainer sendCommand(string category, string cmd, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool send = false, receive = false;

            lock (sync_vmc_object)
            {
                var container = sdcpPacket.createVmcContainer();
                sdcpPacket.setupVmcPacketHeader();
                sdcpPacket.clearContainer();
                container.setCommand(category, cmd);
                send = sdcpTcp.sendPacket(sdcpPacket);
                // Receiving is tried only after a successful send, so a failed send leaves receive
                // false.
                if (send) receive = sdcpTcp.receivePacket(sdcpPacket);
            }
            // The returned container is created from the packet after the reply has been read into
            // it, so it describes the reply rather than the request.
            if (!send || !receive) return (null);
            else return (sdcpPacket.createVmcContainer());
        }

        /// <summary>
        /// Same exchange as the two-word overload, with the text "category cmd cmd2".
        /// </summary>
        public VmcContainer sendCommand(string category, string cmd, string cmd2, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool send = false, receive = false;

            lock (sync_vmc_object)
            {
                var container = sdcpPacket.createVmcContainer();
                sdcpPacket.setupVmcPacketHeader();
                sdcpPacket.clearContainer();
                container.setCommand(category, cmd, cmd2);
                send = sdcpTcp.sendPacket(sdcpPacket);
                if (send) receive = sdcpTcp.receivePacket(sdcpPacket);
            }
            if (!send || !receive) return (null);
            else return (sdcpPacket.createVmcContainer());
        }

        /// <summary>
        /// Same exchange again, with four space-separated words.
        /// </summary>
        public VmcContainer sendCommand(string category, string cmd, string cmd2, string cmd3, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            bool send = false, receive = false;

            lock (sync_vmc_object)
            {
                var container = sdcpPacket.createVmcContainer();
                sdcpPacket.setupVmcPacketHeader();
                sdcpPacket.clearContainer();
                container.setCommand(category, cmd, cmd2, cmd3);
                send = sdcpTcp.sendPacket(sdcpPacket);
                if (send) receive = sdcpTcp.receivePacket(sdcpPacket);
            }
            if (!send || !receive) return (null);
            else return (sdcpPacket.createVmcContainer());
        }

        /// <summary>
        /// Sends "category cmd" once over UDP to broadcastAddr at the packet's UDP port and reads
        /// no reply. It uses a fresh packet, so the caller's TCP packet is untouched, and it does
        /// not take the lock.
        /// </summary>
        public void sendCommandBroadCast(string category, string cmd, string broadcastAddr)
        {
            SdcpPacket sdcpPacket = new SdcpPacket();
            var container = sdcpPacket.createVmcContainer();
            sdcpPacket.setupVmcPacketHeader();
            sdcpPacket.setAllConnection();
            sdcpPacket.clearContainer();
            container.setCommand(category, cmd);
            // IPAddress.Parse throws on a malformed address before any socket is created.
            IPAddress iPAddress = IPAddress.Parse(broadcastAddr);
            IPEndPoint sendEP = new IPEndPoint(iPAddress, sdcpPacket.sdcpUdpPortNumber);
            Socket s = new Socket(AddressFamily.InterNetwork,
                                    SocketType.Dgram, ProtocolType.Udp);

            // ソケットに送信先(ブロードキャストアドレス)情報を設定
            s.SetSocketOption(
                SocketOptionLevel.Socket,
                SocketOptionName.Broadcast,
                1);    //ブロードキャストを許可する場合は1

            // ブロードキャストの送信しソケットをクローズ
            try
            {
                s.SendTo(sdcpPacket.packet, sendEP);
            }
            finally
            {
                // Close runs even if SendTo throws, so the socket is released on every path.
                s.Close();
            }
        }


        /// <summary>
        /// Sends "STATget command" and returns the reply data as ASCII text. Returns null on a
        /// failed exchange, on a packet shorter than 13 bytes, or when the reply length is exactly
        /// 2.
        /// </summary>
        public string getSTATgetMessage(string command, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            lock (sync_vmc_object)
            {
                VmcContainer smc;
                smc = sendCommand(VMC_CMM_GET, command, ref sdcpTcp, ref sdcpPacket);

                if (smc == null) return (null);
                // Index 12 is read next, so the packet needs at least 13 bytes.
                if (sdcpPacket.packet.Length < 13)
                {
                    return (null);
                }
                // Byte 12 gives the reply's data length, from 0 to 255; for example, 6 copies the
                // first 6 bytes of sdcpPacket.data.
                int num = sdcpPacket.packet[12];
                byte[] ba = new byte[num];
                Array.Copy(sdcpPacket.data, ba, num);
                string str;

                // A 2-byte reply yields null rather than text.
                if (2 == num)
                {
                    str = null;
                }
                else
                {
                    str = Encoding.ASCII.GetString(ba);
                }


                return (str);
            }
        }

        /// <summary>
        /// Sends "STATget command" repeatedly until the third space-separated word of the reply
        /// parses as an int, then returns that number. Returns -1 on a failed exchange, on a short
        /// packet, or once IsCommuniceteContinue is false.
        /// </summary>
        public int getSTATgetData(string command, ref SdcpTcp sdcpTcp, ref SdcpPacket sdcpPacket)
        {
            while (is_get_continue)
            {
                // The lock is taken for each attempt, so other exchanges can run between retries.
                lock (sync_vmc_object)
                {
                    string num_str = "";
                    string str;
                    VmcContainer smc;
                    smc = sendCommand(VMC_CMM_GET, command, ref sdcpTcp, ref sdcpPacket);

                    if (smc == null) return (-1);
                    if (sdcpPacket.packet.Length < 13)
                    {
                        return (-1);
                    }
                    int num = sdcpPacket.packet[12];
                    byte[] ba = new byte[num];
                    Array.Copy(sdcpPacket.data, ba, num);

                    // A 2-byte reply carries no number and, like an unparsable reply, falls
                    // through to another attempt.
                    if (2 == num)
                    {
                    }
                    else
                    {
                        str = Encoding.ASCII.GetString(ba);
                        // For example, the reply "A B 125" splits into three words and 125 is
                        // returned, while "A B" has too few words and the request is repeated.
                        string[] split_data = str.Split(' ');
                        if (split_data.Length >= 3)
                        {
                            num_str = split_data[2];
                            int tmp;

                            if (int.TryParse(num_str, out tmp))
                            {
                                return (int.Parse(num_str));
                            }
                        }
                    }
                }
            }

            return (-1);
        }


    } // class VmcCommand
} // namespace MonitorNetwork
