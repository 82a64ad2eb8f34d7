namespace MonitorNetwork
{
    /// <summary>
    /// A payload builder over the data buffer of an SdcpPacket; the packet reads dataLength to know
    /// how many data bytes the last builder wrote.
    /// </summary>
    public interface ISdcpContainer
    {
        ushort dataLength { get; set; }
    }
}
