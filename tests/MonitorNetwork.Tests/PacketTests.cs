using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MonitorNetwork;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonitorNetwork.Tests
{
    public class PacketTests
    {
        // A received buffer as SdcpTcp hands it over: maxSize bytes, the reply at its start.
        private static byte[] received(SdcpPacket pk, byte version, string text)
        {
            byte[] buffer = new byte[pk.maxSize];
            byte[] header = { version, 0x0B, (byte)'S', (byte)'O', (byte)'N', (byte)'Y', 0, 0, 1, 0xF0, 0x01, 0, (byte)text.Length };
            Array.Copy(header, buffer, header.Length);
            Encoding.ASCII.GetBytes(text, 0, text.Length, buffer, header.Length);
            return (buffer);
        }

        private static SdcpPacket vmcPacket(string category, string cmd)
        {
            SdcpPacket pk = new SdcpPacket();
            VmcContainer container = pk.createVmcContainer();
            // The container is created before the header is set up and cleared, and setCommand
            // still writes into the packet afterwards.
            pk.setupVmcPacketHeader();
            pk.clearContainer();
            container.setCommand(category, cmd);
            return (pk);
        }

        [Fact]
        public void VmcPacketHasTheHeaderThenTheCommandText()
        {
            SdcpPacket pk = vmcPacket("STATget", "BRIGHTNESS");
            byte[] p = pk.packet;

            // packet starts with version 3 while packetV4 starts with 4. "STATget BRIGHTNESS" is
            // 7+1+10 = 18 bytes, so the length bytes are 00 12 and the total length is 31.
            Assert.Equal(new byte[] { 3, 0x0B, (byte)'S', (byte)'O', (byte)'N', (byte)'Y', 0, 0, 0 }, p[..9]);
            Assert.Equal(new byte[] { 0, 18 }, p[11..13]);
            Assert.Equal(13 + 18, pk.length);
            Assert.Equal("STATget BRIGHTNESS", Encoding.ASCII.GetString(p, 13, 18));
            Assert.Equal(4, pk.packetV4[0]);

            byte[] vmcItem = p[9..11];
            pk.setupVma();
            byte[] vmaItem = pk.packet[9..11];
            pk.setupVms();
            // Each setup writes its own item into bytes 9-10. Only that the three items differ is
            // checked.
            Assert.NotEqual(vmcItem, vmaItem);
            Assert.NotEqual(vmcItem, pk.packet[9..11]);
            Assert.NotEqual(vmaItem, pk.packet[9..11]);

            pk.setAllConnection();
            Assert.Equal(new byte[] { 0xFF, 0xFF }, pk.packet[6..8]);
        }

        [Fact]
        public void ReplyReplacesALongerCommand()
        {
            SdcpPacket pk = vmcPacket("STATget", "A_NAME_LONGER_THAN_THE_REPLY");
            byte[] buffer = received(pk, 3, "STATget A 1");

            // Assigning a full maxSize buffer keeps only the header plus the data length from
            // bytes 11-12, which is 13 + 11 = 24 bytes. None of the longer command's text is left
            // behind.
            pk.packet = buffer;

            Assert.Equal(buffer[..(13 + 11)], pk.packet);
            Assert.Equal(13 + 11, pk.length);
            Assert.Equal("STATget A 1", Encoding.ASCII.GetString(pk.data, 0, 11));
        }

        [Fact]
        public void ParseGivesOnlyTheFieldsOfTheReply()
        {
            SdcpPacket pk = vmcPacket("STATget", "A_NAME_LONGER_THAN_THE_REPLY");
            pk.packet = received(pk, 3, "STATget BRIGHTNESS 10");

            string[] fields;
            // parse returns the number of fields, which is 3 here.
            Assert.Equal(3, pk.createVmcContainer().parse(out fields));
            Assert.Equal(new[] { "STATget", "BRIGHTNESS", "10" }, fields);
        }

        [Fact]
        public void VmsPacketCarriesColorCustomizingBytes()
        {
            SdcpPacket pk = new SdcpPacket();
            pk.setupVms();
            pk.clearContainer();
            pk.createVmsContainer().colorCustomizingUserLutSelect();

            // The length is the 13 header bytes plus two command bytes, which gives 15.
            Assert.Equal(15, pk.length);
            Assert.Equal(new byte[] { 0x34, 0x22 }, pk.packet[13..]);
        }

        [Fact]
        public void VmaBuildersWriteValuesHighByteFirst()
        {
            SdcpPacket pk = new SdcpPacket();
            pk.setupVma();
            pk.clearContainer();
            VmaContainer container = pk.createVmaContainer();

            container.jigUfTarget(3127, -1, 258);
            // 3127 is 0x0C37, -1 keeps its low 16 bits FF FF, and 258 is 0x0102.
            Assert.Equal(new byte[] { 0x10, 0x05, 0x0C, 0x37, 0xFF, 0xFF, 0x01, 0x02 }, pk.packet[13..]);

            // The second builder starts over at the group byte, so packet[13..] now holds 6 bytes
            // rather than 8.
            container.serviceUpgradeKernel(0x01020304);
            Assert.Equal(new byte[] { 0x20, 0x02, 1, 2, 3, 4 }, pk.packet[13..]);
        }

        [Fact]
        public void ProbeOffsetDecodesSignedValues()
        {
            SdcpPacket pk = new SdcpPacket();
            pk.setupVma();
            pk.clearContainer();
            VmaContainer container = pk.createVmaContainer();
            container.jigGetProbeOffset();
            byte[] buffer = new byte[pk.maxSize];
            // The data length is 8: group and item, then FF E5 = -27, 00 0A = 10 and 80 00 =
            // -32768, the smallest Int16.
            byte[] reply = { 3, 0x0B, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 8, 0x10, 0x0B, 0xFF, 0xE5, 0x00, 0x0A, 0x80, 0x00 };
            Array.Copy(reply, buffer, reply.Length);
            pk.packet = buffer;

            int x, y, Y;
            // The decode reads the container's array, which the test expects to hold the reply
            // assigned through pk.packet.
            container.jigGetProbeOffset(out x, out y, out Y);
            Assert.Equal((-27, 10, -32768), (x, y, Y));
        }

        [Fact]
        public void APartReplyFailsUntilReReadAppendsTheRest()
        {
            // The listener takes the monitor's place on the SDCP port, so openTarget connects to
            // it.
            TcpListener server = new TcpListener(IPAddress.Loopback, 53484);
            server.Start();
            try
            {
                SdcpTcp tcp = new SdcpTcp();
                Assert.True(tcp.openTarget("127.0.0.1"));
                using (TcpClient peer = server.AcceptTcpClient())
                {
                    foreach (byte version in new byte[] { 3, 4 })
                    {
                        SdcpPacket pk = new SdcpPacket();
                        byte[] whole = received(pk, version, "STATget BRIGHTNESS 10")[..(13 + 21)];

                        // Only 16 of the 34 bytes are sent: the 13-byte header and the first 3
                        // text bytes.
                        peer.GetStream().Write(whole, 0, 16);
                        Assert.False(version == 3 ? tcp.receivePacket(pk) : tcp.receivePacketV4(pk));
                        peer.GetStream().Write(whole, 16, whole.Length - 16);
                        // With true as the second argument, the receive reads the remaining 18
                        // bytes and appends them to the 16 that arrived before. The assembled
                        // reply must equal the whole reply.
                        Assert.True(version == 3 ? tcp.receivePacket(pk, true) : tcp.receivePacketV4(pk, true));

                        Assert.Equal(whole, version == 3 ? pk.packet : pk.packetV4);
                    }
                }
                tcp.closeTarget();
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
