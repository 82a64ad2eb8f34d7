using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using MonitorNetwork;
using MonitorStandIn;
using Xunit;

namespace MonitorNetwork.Tests
{
    // The SDCP connection and each kind of command against the stand-in monitor on 127.0.0.1.
    public class MonitorTests : IDisposable
    {
        private readonly StandInMonitor monitor = new StandInMonitor("127.0.0.1");
        private SdcpTcp tcp = new SdcpTcp();
        private SdcpPacket pk = new SdcpPacket();

        public MonitorTests()
        {
            monitor.start();
            Assert.True(tcp.openTarget("127.0.0.1"));
        }

        public void Dispose()
        {
            tcp.closeTarget();
            monitor.stop();
        }

        [Fact]
        public void SdcpConnectsWhereTheMonitorListensOnly()
        {
            SdcpTcp other = new SdcpTcp();
            // A second connection to the same listener must also succeed, here through the
            // openTarget overload with two extra arguments.
            Assert.True(other.openTarget("127.0.0.1", 1000, 1000));
            other.closeTarget();
            Assert.False(new SdcpTcp().openTarget("127.0.0.2"));
        }

        [Fact]
        public void VmcCommandRepliesAreParsed()
        {
            VmcCommand vmc = new VmcCommand();
            Assert.NotNull(vmc.sendCommand("STATset", "BRIGHTNESS", "50", ref tcp, ref pk));

            string[] fields;
            vmc.sendCommand("STATget", "BRIGHTNESS", ref tcp, ref pk).parse(out fields);
            Assert.Equal(new[] { "STATget", "BRIGHTNESS", "50" }, fields);
        }

        [Fact]
        public void VmcStatusReadsTheValueSet()
        {
            VmcCommand vmc = new VmcCommand();
            vmc.sendCommand("STATset", "BRIGHTNESS", "50", ref tcp, ref pk);

            Assert.Equal("STATget BRIGHTNESS 50", vmc.getSTATgetMessage("BRIGHTNESS", ref tcp, ref pk));
            Assert.Equal(50, vmc.getSTATgetData("BRIGHTNESS", ref tcp, ref pk));
            Assert.Null(vmc.getSTATgetMessage("UNKNOWN", ref tcp, ref pk));

            // For an unknown name, getSTATgetData does not return on its own. Clearing
            // IsCommuniceteContinue from another thread after 300 ms makes it stop and return -1.
            new Thread(() => { Thread.Sleep(300); vmc.IsCommuniceteContinue = false; }).Start();
            Assert.Equal(-1, vmc.getSTATgetData("UNKNOWN", ref tcp, ref pk));
        }

        [Fact]
        public void VmcBroadcastReachesTheMonitor()
        {
            VmcCommand vmc = new VmcCommand();
            vmc.sendCommandBroadCast("STATset", "CONTRAST 70", "127.0.0.1");

            // getSTATgetData asks again until the value is there; give up after 5 seconds.
            new Thread(() => { Thread.Sleep(5000); vmc.IsCommuniceteContinue = false; }) { IsBackground = true }.Start();
            Assert.Equal(70, vmc.getSTATgetData("CONTRAST", ref tcp, ref pk));
        }

        [Fact]
        public void VmaAdjustmentGivesTheProbeOffset()
        {
            VmaAdjustmentCommand vma = new VmaAdjustmentCommand();
            int x = 3127, y = 3290, Y = 100, mx = 3100, my = 3300, mY = 95;
            Assert.Equal(VmaAdjustmentCommand.NO_ERROR, vma.sendUfTarget(ref x, ref y, ref Y, ref tcp, ref pk));
            Assert.Equal(VmaAdjustmentCommand.NO_ERROR, vma.sendUfMeas(ref mx, ref my, ref mY, ref tcp, ref pk));

            int ox, oy, oY;
            Assert.Equal(VmaAdjustmentCommand.NO_ERROR, vma.sendGetProbeOffset(ref tcp, ref pk, out ox, out oy, out oY));
            Assert.Equal((-27, 10, -5), (ox, oy, oY));
        }

        [Fact]
        public void VmaFourUnitsAndAClosedConnection()
        {
            VmaAdjustmentCommand vma = new VmaAdjustmentCommand();
            SdcpTcp[] units = new SdcpTcp[4];
            SdcpPacket[] packets = new SdcpPacket[4];
            for (int i = 0; i < 4; i++)
            {
                units[i] = new SdcpTcp();
                Assert.True(units[i].openTarget("127.0.0.1"));
                packets[i] = new SdcpPacket();
            }
            // sendUfProbeSensePos takes one entry per unit in each array, in the same order as the
            // connections and packets.
            Assert.Equal(VmaAdjustmentCommand.NO_ERROR, vma.sendUfProbeSensePos(new[] { 1, 2, 3, 4 }, new[] { 5, 6, 7, 8 }, ref units, ref packets));

            units[0].closeTarget();
            // After its connection is closed, a command on units[0] must report SEND_ERROR rather
            // than throw.
            Assert.Equal(VmaAdjustmentCommand.SEND_ERROR, vma.sendUfCalcMatrix(ref units[0], ref packets[0]));
        }

        [Fact]
        public void VmaServiceVersionAndRestart()
        {
            VmaServiceCommand service = new VmaServiceCommand();
            Assert.Equal(VmaServiceCommand.NO_ERROR, service.sendGetControlSoftwareVersion(ref tcp, ref pk));
            Assert.Equal(monitor.version, Encoding.ASCII.GetString(pk.data, 2, pk.length - 13 - 2));

            Assert.Equal(VmaServiceCommand.NO_ERROR, service.sendUpgradeRestart(ref tcp, ref pk));
        }

        [Fact]
        public void VmsLowLatencySetThenSenseOverV4()
        {
            pk.setupVms();
            pk.clearContainer();
            VmsContainer vms = pk.createVmsContainer();
            vms.universalFunctionDisplayFunctionLowLatencyModeSet(true);
            Assert.True(tcp.sendPacketV4(pk));
            Assert.True(tcp.receivePacketV4(pk));

            pk.setupVms();
            pk.clearContainer();
            vms = pk.createVmsContainer();
            vms.universalFunctionDisplayFunctionLowLatencyModeSence();
            Assert.True(tcp.sendPacketV4(pk));
            Assert.True(tcp.receivePacketV4(pk));

            Assert.Equal(new byte[] { 0xA1, 0xE0, 0x02, 0x01 }, pk.packetV4[13..]);
        }
    }

    public class DiscoveryTests
    {
        [Fact]
        public void SdapFindsTheMonitorByItsProductName()
        {
            SdapUdp sdap = new SdapUdp();
            Assert.True(sdap.open());
            StandInMonitor monitor = new StandInMonitor("127.0.0.1");
            monitor.start();
            try
            {
                SdapPacket pack = null;
                string matched = "";
                bool found = false;
                Stopwatch watch = Stopwatch.StartNew();
                while (!found && watch.ElapsedMilliseconds < 3000)
                {
                    // matched must give the list entry that matched ("MONITOR"), not the product
                    // name "MONITOR-01".
                    found = sdap.read(new List<string> { "OTHER", "MONITOR" }, out pack, out matched);
                    Thread.Sleep(20);
                }

                Assert.True(found);
                Assert.Equal("MONITOR", matched);
                Assert.Equal(("MONITOR-01", "1234567"), (pack.productName, pack.serialNumber));
                Assert.Equal(("127.0.0.1", "127.0.0.1"), (pack.connectionIP, pack.IP_ADDRESS));
                Assert.Equal((SdapPacket.SDAP_VER4, SdapPacket.SDAP_CATEGORY_DISPLAY), (pack.version, pack.category));
                Assert.True(pack.isPeerToPeer());
            }
            finally
            {
                monitor.stop();
                sdap.close();
            }

            // A new SdapUdp must open after close, so close has to release the socket.
            SdapUdp again = new SdapUdp();
            Assert.True(again.open());
            again.close();
        }
    }
}
