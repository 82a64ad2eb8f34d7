/*
 * Keeps one TCP connection to a target at a configurable host and a fixed port, and moves
 * SdcpPacket buffers over it. A caller sets the host and opens with an openTarget overload, which
 * connects through connectTarget and then sets the timeouts. It then sends with sendPacket or
 * sendPacketV4 and reads the reply with receivePacket or receivePacketV4. The reRead overloads
 * append bytes that arrived late. Every receive overload shares the same reply fields, so a reRead
 * continues whichever receive ran last. Failures are printed to the console and reported as false
 * instead of thrown.
 */
using System;
using System.Net.Sockets;

using System.Diagnostics;      // Debug

namespace MonitorNetwork
{
    public class SdcpTcp
    {
        private string host;
        private int portTarget;

        /// <summary>
        /// Null until connectTarget succeeds, so methods that use it need a successful open first;
        /// the send and receive calls report a missing connection as false through their catch
        /// blocks.
        /// </summary>
        private TcpClient client;
        private byte[] receivedBuffer;  // the reply read so far
        /// <summary>
        /// Count of valid bytes at the start of receivedBuffer; a plain receive resets it and a
        /// reRead grows it.
        /// </summary>
        private int receivedSize;

        /// <summary>
        /// Milliseconds, as TcpClient timeouts are; used only by the openTarget overloads that take
        /// no timeout arguments.
        /// </summary>
        private const int RECIVE_TIME_OUT = 10000;
        private const int SEND_TIME_OUT = 5000;

        public SdcpTcp()
        {
            // Used until setHost or an openTarget overload with a host replaces the host; nothing
            // in this class changes the port.
            this.portTarget = 53484;
            this.host = "192.168.0.1";
        }
        public void setHost(string h)
        {
            this.host = h;
        }
        /// <summary>
        /// Bytes already received and waiting; checking it before a receive lets a caller avoid
        /// blocking for up to the receive timeout.
        /// </summary>
        public int availableByte()
        {
            return this.client.Available;
        }

        /// <summary>
        /// Changes the timeout of an already open client; zero and negative values are ignored and
        /// the current timeout stays, so this cannot set an infinite timeout.
        /// </summary>
        public void setSdcpSendTimeOut(int sendTimeOut) // tcp is "int"
        {
            if (sendTimeOut > 0)  // 0 is infinite
            {
                client.SendTimeout = sendTimeOut;
            }
        }
        public void setSdcpReciveTimeOut(int reciveTimeOut)
        {
            if (reciveTimeOut > 0)  // 0 is infinite
            {
                client.ReceiveTimeout = reciveTimeOut;
            }
        }
        public bool connectTarget()
        {
            try
            {
                // The constructor resolves the host and connects synchronously; on failure it
                // throws before the assignment, so client keeps whatever it held before.
                this.client = new TcpClient(this.host, this.portTarget);
                // Lingering enabled with zero seconds makes Close reset the connection at once and
                // drop unsent data instead of waiting for it.
                this.client.LingerState = new LingerOption(true, 0);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
        public bool openTarget()
        {
            if (connectTarget())
            {
                client.ReceiveTimeout = RECIVE_TIME_OUT;
                client.SendTimeout = SEND_TIME_OUT;
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool openTarget(string hst)
        {
            host = hst;
            return openTarget();
        }
        /// <summary>
        /// Timeouts go straight to TcpClient, so zero here means no timeout, unlike
        /// setSdcpSendTimeOut, which ignores zero; the send timeout is the first argument.
        /// </summary>
        public bool openTarget(int sendTimeOut, int recvTimeout)
        {
            if (connectTarget())
            {
                client.ReceiveTimeout = recvTimeout;
                client.SendTimeout = sendTimeOut;
                return true;
            }
            else
            {
                return false;
            }

        }

        public bool openTarget(string hst, int sendTimeOut, int recvTimeout)
        {
            host = hst;
            return openTarget(sendTimeOut, recvTimeout);
        }

        /// <summary>
        /// Errors from Close are only printed; client is not cleared, so a later send or receive on
        /// it fails in GetStream and returns false.
        /// </summary>
        public void closeTarget()
        {
            try
		    {
                client.Close();
		    }
		    catch(Exception ex)
		    {
                Console.WriteLine(ex.Message);
		    }
        }
        // host_to_target
        public bool sendPacket(SdcpPacket packet)
        {
            try
            {
                NetworkStream stream = this.client.GetStream();
                // Writes exactly packet.length bytes from the start of packet.packet; the call
                // blocks until written, and an elapsed SendTimeout throws and yields false.
                stream.Write(packet.packet, 0, packet.length);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }
        // host_to_target
        public bool sendPacketV4(SdcpPacket packet) // V4 で読めるフォーマット
        {
            try
            {
                NetworkStream stream = this.client.GetStream();
                stream.Write(packet.packetV4, 0, packet.lengthV4);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        // target_to_host
        public bool receivePacket(SdcpPacket packet)
        {
            try
            {
                // A fresh buffer for each call, so a reply that an earlier call left in another
                // packet is not overwritten.
                byte[] tempbuffer = new byte[packet.maxSize];
                NetworkStream stream = this.client.GetStream();
                // One Read returns whatever has arrived, which may be less than a full reply; it
                // waits until at least one byte arrives or ReceiveTimeout elapses, and returns 0
                // once the peer has closed.
                receivedSize = stream.Read(tempbuffer, 0, packet.maxSize);
                receivedBuffer = tempbuffer;
                // The packet and receivedBuffer now share one array, which a later reRead appends
                // into.
                packet.packet = tempbuffer;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            // False here can mean a short read rather than an error: with length 10 and 6 bytes
            // read it returns false, and receivedSize stays 6 for a reRead.
            return receivedSize >= packet.length;
        }
        // target_to_host
        public bool receivePacketV4(SdcpPacket packet)  
        {
            try
            {
                byte[] tempbuffer = new byte[packet.maxSize];
                NetworkStream stream = this.client.GetStream();
                receivedSize = stream.Read(tempbuffer, 0, packet.maxSize);
                receivedBuffer = tempbuffer;
                packet.packetV4 = tempbuffer;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return receivedSize >= packet.lengthV4;
        }

        public bool receivePacket(SdcpPacket packet, bool reRead)
        {
            // Needs an earlier receive that set receivedBuffer; without one, Array.Copy gets null
            // and the exception is reported as false.
            if (reRead)
            {
                try
                {
                    NetworkStream stream = this.client.GetStream();
                    Byte[] tempbuffer = new Byte[packet.maxSize];
                    // Asks only for the space left in the shared buffer: with maxSize 64 and 6
                    // bytes held, at most 58 more are read and copied in at offset 6; if 4 more
                    // arrive, receivedSize becomes 10 and a length of 10 now returns true.
                    int recvSize = stream.Read(tempbuffer, 0, packet.maxSize - receivedSize);
                    Array.Copy(tempbuffer, 0, receivedBuffer, receivedSize, recvSize);
                    receivedSize += recvSize;
                    packet.packet = receivedBuffer;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }
                return receivedSize >= packet.length;
            }
            else
            {
                return receivePacket(packet);
            }
        }
        /// <summary>
        /// Works like the reRead overload above but checks against lengthV4 and stores into
        /// packetV4; because the buffer and count are shared, it only continues correctly after a
        /// V4 receive.
        /// </summary>
        public bool receivePacketV4(SdcpPacket packet, bool reRead)
        {
            if (reRead)
            {
                try
                {
                    NetworkStream stream = this.client.GetStream();
                    Byte[] tempbuffer = new Byte[packet.maxSize];
                    int recvSize = stream.Read(tempbuffer, 0, packet.maxSize - receivedSize);
                    Array.Copy(tempbuffer, 0, receivedBuffer, receivedSize, recvSize);
                    receivedSize += recvSize;
                    packet.packetV4 = receivedBuffer;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }
                return receivedSize >= packet.lengthV4;
            }
            else
            {
                return receivePacketV4(packet);
            }
        }

        /// <summary>
        /// Prints the current send and receive timeouts in milliseconds; needs an open client.
        /// </summary>
        public void checkTimeOut()
        {
            Console.WriteLine("SDCP Timeout Check:: send[{0}] recive[{1}]",
                this.client.SendTimeout.ToString(),
                this.client.ReceiveTimeout.ToString());
        }
    };  // SdcpTcp

}  // MonitorNetwork
