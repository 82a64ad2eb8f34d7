// Stand-in for the networked video monitor that MonitorNetwork commands; it is not the device.
// On one address it answers SDCP over TCP 53484, takes VMC broadcasts on UDP 53484 and announces
// itself by SDAP to UDP 53862, reading the bytes in the layout SdcpPacket and SdapPacket use and
// answering from what it was sent, so everything the library does runs on one machine.
// Start: dotnet run --project stubs/MonitorStandIn [address]   (127.0.0.1 by default)
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MonitorStandIn
{
    public class StandInMonitor
    {
        private const int SDCP_PORT = 53484;
        private const int SDAP_PORT = 53862;
        private const int HEADER_SIZE = 13;
        private const int SDAP_PACKET_SIZE = 122;

        // Item numbers (header bytes 9-10), as SdcpPacket writes them.
        private const int ITEM_VMC = 0xF001;
        private const int ITEM_VMA = 0xF002;

        // VMA command groups and the items answered other than by a status, as VmaContainer writes them.
        private const byte VMA_ADJUSTMENT = 0x10;
        private const byte VMA_ADJUSTMENT_UF_TARGET = 0x05;
        private const byte VMA_ADJUSTMENT_UF_MEAS = 0x06;
        private const byte VMA_ADJUSTMENT_GET_PROBE_OFFSET = 0x0B;
        private const byte VMA_SERVICE = 0x20;
        private const byte VMA_SERVICE_UPGRADE_RESTART = 0x04;
        private const byte VMA_SERVICE_GET_RTC = 0x05;
        private const byte VMA_SERVICE_GET_CONTROL_SOFTWARE_VERSION = 0x06;

        private static readonly byte[] COMMUNITY = { (byte)'S', (byte)'O', (byte)'N', (byte)'Y' };
        private static readonly byte[] STATUS = Encoding.ASCII.GetBytes("OK");

        // Settings.
        public string productName = "MONITOR-01";
        public UInt32 serialNumber = 1234567;
        public string version = "1.00";

        private readonly IPAddress address;
        private TcpListener listener;
        private UdpClient broadcastSocket;
        private Timer announcer;
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private readonly object sync = new object();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Dictionary<int, byte[]> vmsValues = new Dictionary<int, byte[]>();
        private readonly int[] ufTarget = new int[3];
        private readonly int[] ufMeas = new int[3];

        public StandInMonitor(string address)
        {
            this.address = IPAddress.Parse(address);
        }

        public static void Main(string[] args)
        {
            StandInMonitor monitor = new StandInMonitor(args.Length > 0 ? args[0] : "127.0.0.1");
            monitor.start();
            Console.WriteLine("Stand-in monitor on {0}: SDCP TCP/UDP {1}, SDAP to UDP {2}",
                monitor.address, SDCP_PORT, SDAP_PORT);
            Thread.Sleep(Timeout.Infinite);
        }

        public void start()
        {
            listener = new TcpListener(address, SDCP_PORT);
            listener.Start();
            broadcastSocket = new UdpClient(new IPEndPoint(address, SDCP_PORT));
            new Thread(acceptLoop) { IsBackground = true }.Start();
            new Thread(broadcastLoop) { IsBackground = true }.Start();
            announcer = new Timer(announce, null, 0, 5000);
        }

        public void stop()
        {
            announcer.Dispose();
            listener.Stop();
            broadcastSocket.Close();
            lock (connections)
            {
                foreach (TcpClient c in connections) c.Close();
            }
        }

        private void acceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (connections) connections.Add(client);
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }  // stopped
        }

        private void serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[HEADER_SIZE];
                while (true)
                {
                    stream.ReadExactly(header);
                    byte[] data = new byte[(header[11] << 8) | header[12]];
                    stream.ReadExactly(data);
                    byte[] body = answer(header, data);
                    if (body == null) break;  // restarting: no answer, the connection closes

                    byte[] reply = new byte[HEADER_SIZE + body.Length];
                    Array.Copy(header, reply, HEADER_SIZE);
                    reply[8] = 1;
                    reply[11] = (byte)(body.Length >> 8);
                    reply[12] = (byte)body.Length;
                    Array.Copy(body, 0, reply, HEADER_SIZE, body.Length);
                    stream.Write(reply);
                }
            }
            catch (Exception) { }  // closed by the peer or stopped
            client.Close();
        }

        private void broadcastLoop()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] pk = broadcastSocket.Receive(ref from);
                    if (pk.Length > HEADER_SIZE && ((pk[9] << 8) | pk[10]) == ITEM_VMC)
                    {
                        vmc(pk[HEADER_SIZE..]);
                    }
                }
            }
            catch (Exception) { }  // stopped
        }

        private byte[] answer(byte[] header, byte[] data)
        {
            int item = (header[9] << 8) | header[10];
            if (item == ITEM_VMC) return (vmc(data));
            if (item == ITEM_VMA) return (vma(data));
            return (vms(data));
        }

        private byte[] vmc(byte[] data)
        {
            string[] words = Encoding.ASCII.GetString(data).Split(' ');
            lock (sync)
            {
                if (words[0] == "STATset" && words.Length >= 3)
                {
                    values[words[1]] = words[2];
                }
                else if (words[0] == "STATget" && words.Length >= 2 && values.ContainsKey(words[1]))
                {
                    return (Encoding.ASCII.GetBytes("STATget " + words[1] + " " + values[words[1]]));
                }
            }
            return (STATUS);
        }

        private byte[] vma(byte[] data)
        {
            byte group = data[0], item = data[1];
            if (group == VMA_ADJUSTMENT)
            {
                lock (sync)
                {
                    if (item == VMA_ADJUSTMENT_UF_TARGET) readXyY(data, ufTarget);
                    if (item == VMA_ADJUSTMENT_UF_MEAS) readXyY(data, ufMeas);
                    if (item == VMA_ADJUSTMENT_GET_PROBE_OFFSET)
                    {
                        byte[] offset = { group, item, 0, 0, 0, 0, 0, 0 };
                        for (int i = 0; i < 3; i++)
                        {
                            int v = ufMeas[i] - ufTarget[i];
                            offset[2 + i * 2] = (byte)(v >> 8);
                            offset[3 + i * 2] = (byte)v;
                        }
                        return (offset);
                    }
                }
            }
            else if (group == VMA_SERVICE)
            {
                if (item == VMA_SERVICE_UPGRADE_RESTART) return (null);
                if (item == VMA_SERVICE_GET_RTC) return (withText(group, item, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                if (item >= VMA_SERVICE_GET_CONTROL_SOFTWARE_VERSION) return (withText(group, item, version));
            }
            return (new byte[] { group, item, 0 });
        }

        private static void readXyY(byte[] data, int[] xyY)
        {
            for (int i = 0; i < 3; i++)
            {
                xyY[i] = (Int16)((data[2 + i * 2] << 8) | data[3 + i * 2]);
            }
        }

        private static byte[] withText(byte group, byte item, string text)
        {
            byte[] body = new byte[2 + text.Length];
            body[0] = group;
            body[1] = item;
            Encoding.ASCII.GetBytes(text, 0, text.Length, body, 2);
            return (body);
        }

        private byte[] vms(byte[] data)
        {
            int key = ((data[0] & 0x7F) << 8) | data[1];
            byte[] kept;
            lock (sync)
            {
                if ((data[0] & 0x80) == 0)
                {
                    vmsValues[key] = data[2..];
                    return (data[..2]);
                }
                kept = vmsValues.GetValueOrDefault(key, new byte[0]);
            }
            byte[] body = new byte[2 + kept.Length];
            Array.Copy(data, body, 2);
            Array.Copy(kept, 0, body, 2, kept.Length);
            return (body);
        }

        private void announce(object state)
        {
            byte[] pk = new byte[SDAP_PACKET_SIZE];
            pk[0] = (byte)'D';
            pk[1] = (byte)'A';
            pk[2] = 0x04;  // SDAP version 4
            pk[3] = 0x0B;  // display
            Array.Copy(COMMUNITY, 0, pk, 4, COMMUNITY.Length);
            Encoding.ASCII.GetBytes(productName, 0, Math.Min(productName.Length, 12), pk, 8);
            for (int i = 0; i < 4; i++)
            {
                pk[20 + i] = (byte)(serialNumber >> (24 - i * 8));
            }
            pk[24] = 0x03;  // power normal
            Array.Copy(address.GetAddressBytes(), 0, pk, 50, 4);
            // Group and unit IDs (bytes 120, 121) stay 0: peer to peer.
            try
            {
                using (UdpClient s = new UdpClient())
                {
                    s.Send(pk, pk.Length, new IPEndPoint(address, SDAP_PORT));
                }
            }
            catch (Exception) { }
        }
    }
}
