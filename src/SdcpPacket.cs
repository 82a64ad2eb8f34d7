using System;

namespace MonitorNetwork
{
    /// <summary>
    /// One SDCP packet: a 13-byte header and a data buffer. The containers it creates keep a
    /// reference to that buffer and write their command into it; a received reply is copied into
    /// the same buffer.
    /// </summary>
    public class SdcpPacket
    {
        private const int HEADER_SIZE = 13;
        private const int DATA_SIZE = 1024;

        private const byte SDCP_VERSION = 0x03;
        private const byte SDCP_VERSION_V4 = 0x04;
        private const byte GROUP_ID_ALL = 0xFF;
        private const byte UNIT_ID_ALL = 0xFF;
        private const byte REQUEST = 0x00;

        // Item numbers (bytes 9-10) telling the three kinds of command apart.
        private const UInt16 ITEM_VMC = 0xF001;
        private const UInt16 ITEM_VMA = 0xF002;
        private const UInt16 ITEM_VMS = 0xF003;

        private const int INDEX_VERSION = 0;
        private const int INDEX_CATEGORY = 1;
        private const int INDEX_COMMUNITY = 2;
        private const int INDEX_GROUPID = 6;
        private const int INDEX_UNITID = 7;
        private const int INDEX_REQUEST = 8;
        private const int INDEX_ITEM = 9;
        private const int INDEX_LENGTH = 11;

        private static readonly byte[] COMMUNITY = { (byte)'S', (byte)'O', (byte)'N', (byte)'Y' };

        public byte[] data;
        public int maxSize;
        public int sdcpUdpPortNumber;

        private byte[] header;
        private ushort dataLen;
        private ISdcpContainer container;

        public SdcpPacket()
        {
            this.data = new byte[DATA_SIZE];
            this.header = new byte[HEADER_SIZE];
            this.maxSize = HEADER_SIZE + DATA_SIZE;
            this.sdcpUdpPortNumber = 53484;
        }

        /// <summary>
        /// The header with the current data length, followed by that many data bytes. Setting it
        /// takes a received buffer: the header, then as many data bytes as its length says.
        /// </summary>
        public byte[] packet
        {
            get
            {
                ushort len = currentLength;
                byte[] pk = new byte[HEADER_SIZE + len];
                Array.Copy(this.header, pk, HEADER_SIZE);
                pk[INDEX_LENGTH] = (byte)(len >> 8);
                pk[INDEX_LENGTH + 1] = (byte)len;
                Array.Copy(this.data, 0, pk, HEADER_SIZE, len);
                return (pk);
            }
            set
            {
                Array.Copy(value, this.header, HEADER_SIZE);
                int len = (value[INDEX_LENGTH] << 8) | value[INDEX_LENGTH + 1];
                this.dataLen = (ushort)Math.Min(len, Math.Min(DATA_SIZE, value.Length - HEADER_SIZE));
                Array.Copy(value, HEADER_SIZE, this.data, 0, this.dataLen);
                this.container = null;
            }
        }
        public int length
        {
            get { return (HEADER_SIZE + currentLength); }
        }

        /// <summary>
        /// The same packet with version byte 4.
        /// </summary>
        public byte[] packetV4
        {
            get
            {
                byte[] pk = this.packet;
                pk[INDEX_VERSION] = SDCP_VERSION_V4;
                return (pk);
            }
            set { this.packet = value; }
        }
        public int lengthV4
        {
            get { return (this.length); }
        }

        private ushort currentLength
        {
            get { return ((this.container != null) ? this.container.dataLength : this.dataLen); }
        }

        private void setupHeader(UInt16 item)
        {
            this.header[INDEX_VERSION] = SDCP_VERSION;
            this.header[INDEX_CATEGORY] = SdapPacket.SDAP_CATEGORY_DISPLAY;
            Array.Copy(COMMUNITY, 0, this.header, INDEX_COMMUNITY, COMMUNITY.Length);
            this.header[INDEX_GROUPID] = 0;
            this.header[INDEX_UNITID] = 0;
            this.header[INDEX_REQUEST] = REQUEST;
            this.header[INDEX_ITEM] = (byte)(item >> 8);
            this.header[INDEX_ITEM + 1] = (byte)item;
        }
        public void setupVmcPacketHeader()
        {
            setupHeader(ITEM_VMC);
        }
        public void setupVma()
        {
            setupHeader(ITEM_VMA);
        }
        public void setupVms()
        {
            setupHeader(ITEM_VMS);
        }

        /// <summary>
        /// Marks the packet for all devices, as a broadcast needs.
        /// </summary>
        public void setAllConnection()
        {
            this.header[INDEX_GROUPID] = GROUP_ID_ALL;
            this.header[INDEX_UNITID] = UNIT_ID_ALL;
        }

        public void clearContainer()
        {
            this.dataLen = 0;
        }

        public VmcContainer createVmcContainer()
        {
            VmcContainer c = new VmcContainer(ref this.data, this.dataLen);
            this.container = c;
            return (c);
        }
        public VmaContainer createVmaContainer()
        {
            VmaContainer c = new VmaContainer(ref this.data, this.dataLen);
            this.container = c;
            return (c);
        }
        public VmsContainer createVmsContainer()
        {
            VmsContainer c = new VmsContainer(ref this.data, this.dataLen);
            this.container = c;
            return (c);
        }
    }  // SdcpPacket
}  // MonitorNetwork
