// MonitorNetwork in use: find monitors by their SDAP announcements, then command one over SDCP.
// With the stand-in running (dotnet run --project stubs/MonitorStandIn):
//   dotnet run --project example -- 127.0.0.1
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using MonitorNetwork;

// The address is used only for the SDCP connection below; discovery listens for announcements from
// any monitor.
string address = args.Length > 0 ? args[0] : "127.0.0.1";

SdapUdp sdap = new SdapUdp();
if (sdap.open())
{
    HashSet<string> found = new HashSet<string>();
    Stopwatch watch = Stopwatch.StartNew();
    // Discovery polls read every 100 ms for six seconds.
    while (watch.ElapsedMilliseconds < 6000)
    {
        SdapPacket pack;
        string matched;
        // read is passed no name list. found keys on address plus serial, so a monitor that
        // announces more than once is printed only once.
        if (sdap.read(null, out pack, out matched) && found.Add(pack.connectionIP + " " + pack.serialNumber))
        {
            Console.WriteLine("Found {0}, serial {1}, at {2}", pack.productName, pack.serialNumber, pack.connectionIP);
        }
        Thread.Sleep(100);
    }
    sdap.close();
}

SdcpTcp tcp = new SdcpTcp();
// The program exits with code 1 before sending any command if nothing answers at the address.
if (!tcp.openTarget(address))
{
    Console.WriteLine("No monitor answers at {0}", address);
    return 1;
}
SdcpPacket packet = new SdcpPacket();

VmcCommand vmc = new VmcCommand();
vmc.sendCommand("STATset", "BRIGHTNESS", "50", ref tcp, ref packet);
Console.WriteLine("VMC: {0}", vmc.getSTATgetMessage("BRIGHTNESS", ref tcp, ref packet));

VmaServiceCommand service = new VmaServiceCommand();
if (service.sendGetControlSoftwareVersion(ref tcp, ref packet) == VmaServiceCommand.NO_ERROR)
{
    // The reply's data starts with the echoed group and item bytes. The text therefore begins at
    // data[2], and its length is the whole packet length minus the 13-byte header minus those 2
    // bytes.
    Console.WriteLine("VMA: control software version {0}", Encoding.ASCII.GetString(packet.data, 2, packet.length - 13 - 2));
}

// Each VMS command goes through the same steps: set up the packet for VMS, clear the previous
// container, build the command, send it, then read the reply before the next send.
packet.setupVms();
packet.clearContainer();
packet.createVmsContainer().universalFunctionDisplayFunctionLowLatencyModeSet(true);
tcp.sendPacket(packet);
tcp.receivePacket(packet);
packet.setupVms();
packet.clearContainer();
packet.createVmsContainer().universalFunctionDisplayFunctionLowLatencyModeSence();
tcp.sendPacket(packet);
tcp.receivePacket(packet);
// Prints, in hex, every byte of the sense reply after the 13-byte header.
Console.WriteLine("VMS: low latency {0}", BitConverter.ToString(packet.packet, 13));

tcp.closeTarget();
return 0;
