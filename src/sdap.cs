/*
 * Receives UDP datagrams on a fixed port and decodes them as SdapPacket records. SdapUdp binds a
 * datagram socket with open, then read polls it without blocking. When a datagram is waiting, read
 * copies it into a new SdapPacket together with the sender's address. It then checks the header
 * and community bytes and can match the product name against a list of prefixes. SdapPacket holds
 * the raw bytes and reads each field at a fixed byte offset, so its properties mean something only
 * after read has filled it. close releases the socket and must run before the same port is opened
 * again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using System.Diagnostics;

using System.Collections.Generic;  // Liste

namespace MonitorNetwork
{
    public class SdapPacket {
        public const byte SDAP_VER4  = (byte)0x04;
        public const byte SDAP_VER5  = (byte)0x05;
        public const UInt16 SDAP_ID = (UInt16)0x4441;
        public const byte SDAP_CATEGORY_DISPLAY = (byte)0x0B;
        public const byte SDAP_CATEGORY_CONTROLLER = (byte)0x0c;
        public const byte SDAP_POWER_NORMAL = (byte)0x03;
        public const byte SDAP_POWER_STANBY = (byte)0x00;
        
        public const int SDAP_MIN_BROADCAST_PERIOD = 5;
        public const int SDAP_MAX_BROADCAST_PERIOD = 30;
        public const byte SDAP_MONITOR_CATEGORY_BVM_CRT = (byte)0x01;
        public const byte SDAP_MONITOR_CATEGORY_PVM_CRT = (byte)0x02;
        public const byte SDAP_MONITOR_CATEGORY_BVM_LCD = (byte)0x03;
        public const byte SDAP_MONITOR_CATEGORY_PVM_LCD = (byte)0x04;
        public const byte SDAP_MONITOR_CATEGORY_LUMA_LCD = (byte)0x05;
        public const byte SDAP_MONITOR_CATEGORY_4K_QUADPARTITION = (byte)0x06;
        public const byte SDAP_MONITOR_CATEGORY_CONTROLLER = (byte)0x80;
        
        public const UInt16 SDAP_ERR_INVALID_LENGTH  = (UInt16)0x0103;
        public const UInt16 SDAP_ERR_SHORT_DATA      = (UInt16)0x0111;
        public const UInt16 SDAP_ERR_DIFFCOMMUNITY   = (UInt16)0x0201;
        public const UInt16 SDAP_ERR_INVALID_HEADER_ID = (UInt16)0x1001;
        public const UInt16 SDAP_ERR_INVALID_VERSION = (UInt16)0x1002;
        public const UInt16 SDAP_ERR_INVALID_CATEGORY = (UInt16)0x1003;
        public const UInt16 SDAP_ERR_INVALID_ID      = (UInt16)0x1021;
        public const UInt16 SDAP_ERR_NETWORK_TIMEOUT = (UInt16)0x2001;
        public const UInt16 SDAP_ERR_INTERNAL_NETWORK = (UInt16)0xfffe;

        public const byte SDAP_SUPPRT_VERSION_4 = (byte)0x00;
        public const byte SDAP_SUPPRT_VERSION_5 = (byte)0x01;
        public const byte SDAP_SUPPRT_VERSION_4_5 = (byte)0x02;
        public const byte MAX_SDAP_SUPPORT_VERSION_NUM = (byte)0x02;
        public const int SDAP_PRODUCTNAME_LEN = 12;
        public const int SDAP_LOCATION_LEN = 24;
        public const int NUM_OF_NETADDR = 4;
        public const int SDAP_NAME_LEN = 24;
        public const int SDAP_REGION_LEN = 24;
        /// <summary>
        /// The V4 layout ends with the unit ID at offset 121, which gives 122 bytes; the receive
        /// buffer is sized for the larger V5 form so that either one fits.
        /// </summary>
        public const int SDAP_V4_PACKET_SIZE = 122;
        public const int SDAP_V5_PACKET_SIZE = 144;
        public const int SDAP_MAX_PACKET_SIZE = SDAP_V5_PACKET_SIZE;
        public const int SDAP_MONITOR_CATEGORY_LEN = 2;
        public const int SDAP_BOARD_NUMBER_LEN = 4;
        public const int SDAP_RESERVED_LEN = 16;
        public const int COMMUNITY_LEN = 4;

        // byte addr
        private const UInt32 INDEX_HEADER = 0;
        /// <summary>
        /// Byte offsets into packet, and each gap matches a length constant: the product name at 8
        /// plus SDAP_PRODUCTNAME_LEN 12 reaches the serial number at 20, and the name at 96 plus
        /// SDAP_NAME_LEN 24 reaches the group ID at 120.
        /// </summary>
        private const UInt32 INDEX_VERSION = 2;
        private const UInt32 INDEX_CATEGORY = 3;
        private const UInt32 INDEX_COMMUNITY = 4;
        private const UInt32 INDEX_PRODUCTNAME = 8;
        private const UInt32 INDEX_SERIALNO = 20;
        private const UInt32 INDEX_POWER_STATUS = 24;
        private const UInt32 INDEX_LOCATION = 26;
        private const UInt32 INDEX_CONNECTION_IP = 50;
        private const UInt32 INDEX_ACCEPTABLE_IP_1 = 54;
        private const UInt32 INDEX_ACCEPTABLE_IP_2 = 58;
        private const UInt32 INDEX_ACCEPTABLE_IP_3 = 62;
        private const UInt32 INDEX_ACCEPTABLE_IP_4 = 66;
        private const UInt32 INDEX_ERROR = 70;
        private const UInt32 INDEX_REGION = 72;
        private const UInt32 INDEX_NAME = 96;
        private const UInt32 INDEX_GROUPID = 120;
        private const UInt32 INDEX_UNITID = 121;

        /// <summary>
        /// Raw datagram bytes; ReceiveFrom writes into this array in place, so in a fresh packet
        /// the bytes past the received length stay zero.
        /// </summary>
        public byte[] packet;
        /// <summary>
        /// Filled by read from the datagram's source address rather than from the packet contents;
        /// IP_ADDRESS formats it.
        /// </summary>
        public byte[] ipAddress;

        public SdapPacket()
        {
            this.packet = new byte[SDAP_V5_PACKET_SIZE];
            this.ipAddress = new byte[4];
         }
        
        /// <summary>
        /// Checks only the two header bytes; version and category are not validated here or in
        /// read.
        /// </summary>
        public bool isHeaderOk()
        {
            return (this.packet[INDEX_HEADER] == 'D' && packet[INDEX_HEADER + 1] == 'A') ? true : false;
        }
        /// <summary>
        /// Compares the four bytes at offset 4 with fixed ASCII characters; read rejects any packet
        /// whose community differs.
        /// </summary>
        public bool isCommunityOk()
        {
            return (this.packet[INDEX_COMMUNITY] == 'S' && packet[INDEX_COMMUNITY + 1] == 'O' &&
                    this.packet[INDEX_COMMUNITY + 2] == 'N' && packet[INDEX_COMMUNITY + 3] == 'Y') ? true : false;
        }
        /// <summary>
        /// True only when both the group and the unit bytes are zero.
        /// </summary>
        public bool isPeerToPeer()
        {
            return (this.groupID == 0 && this.unitID == 0) ? true : false;
        }

        public byte version {
            get { return this.packet[INDEX_VERSION]; }
        }
        public byte category {
            get { return this.packet[INDEX_CATEGORY]; }
        }
        /// <summary>
        /// Reads at most 12 bytes, at offsets 8 through 19, and stops at the first zero byte; each
        /// byte becomes one char, so the bytes 0x41, 0x42, 0x00 give "AB".
        /// </summary>
        public string productName {
            get
            {
                string sProductNAme = "";
                for (UInt32 i = INDEX_PRODUCTNAME; i < INDEX_SERIALNO; i++)
                {
                    if (this.packet[i] == 0)
                    {
                        break;
                    }
                    sProductNAme += (char)this.packet[i];
                }
                return sProductNAme;
            }
        }
        /// <summary>
        /// Combines the bytes at offsets 20 to 23 in big-endian order into an unsigned decimal
        /// string: 00 01 02 03 becomes 0x00010203, which prints as "66051".
        /// </summary>
        public string serialNumber
        {
            get
            {
                UInt32 bn = 0;
                for (UInt32 i = INDEX_SERIALNO; i < INDEX_POWER_STATUS; i++)
                {
                    bn = bn << 8;
                    bn |= this.packet[i];
                }
                return bn.ToString();
            }
        }
        /// <summary>
        /// Each of these four returns one octet of the connection address as a decimal string.
        /// </summary>
        public string connectionIP1
        {
            get { return this.packet[INDEX_CONNECTION_IP + 0].ToString(); }
        }
        public string connectionIP2
        {
            get { return this.packet[INDEX_CONNECTION_IP + 1].ToString(); }
        }
        public string connectionIP3
        {
            get { return this.packet[INDEX_CONNECTION_IP + 2].ToString(); }
        }
        public string connectionIP4
        {
            get { return this.packet[INDEX_CONNECTION_IP + 3].ToString(); }
        }
        public string connectionIP
        {
            get { 
		        string ip =
        		    this.packet[INDEX_CONNECTION_IP + 0].ToString();
		             ip += ".";
		             ip += this.packet[INDEX_CONNECTION_IP + 1].ToString();
		             ip += ".";
                     ip += this.packet[INDEX_CONNECTION_IP + 2].ToString();
		             ip += ".";
                     ip += this.packet[INDEX_CONNECTION_IP + 3].ToString();
                return ip;
            }
        }

        public byte groupID
        {
            get { return this.packet[INDEX_GROUPID]; }
        }
        public byte unitID
        {
            get { return  this.packet[INDEX_UNITID]; }
        }
        /// <summary>
        /// Formats the sender address stored by read, which may differ from the connectionIP
        /// carried inside the packet.
        /// </summary>
        public string IP_ADDRESS
        {
            get 
            {
                string ip = this.ipAddress[0].ToString() + "." +
                            this.ipAddress[1].ToString() + "." +
                            this.ipAddress[2].ToString() + "." +
                            this.ipAddress[3].ToString();
                return ip;
            }
        }

    }  // SdapPacket


    /// <summary>
    /// Owns one UDP socket: open must succeed before read, and close sets the socket back to null.
    /// </summary>
    public class SdapUdp
    {
        private Socket socket;
        private IPEndPoint ip_end_point;

        private const int SDAP_PORT_NUMBER = 53862;

        public SdapUdp()
        {
            this.socket = null;
        }
        /// <summary>
        /// Binds to every local IPv4 interface. If Bind fails, for example because another socket
        /// already holds the port, the method returns false and the unbound socket stays in the
        /// field until close.
        /// </summary>
        public bool open()
        {
            IPAddress ip = System.Net.IPAddress.Any;
            this.ip_end_point = new IPEndPoint(ip, SDAP_PORT_NUMBER);
            this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                this.socket.Bind(this.ip_end_point);
                System.Diagnostics.Debug.WriteLine("Bind OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Winsock error" + ex.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// Binds only to the local interface with the given address, so datagrams arriving on other
        /// interfaces are not received; Parse runs outside the try, so a malformed address throws
        /// to the caller.
        /// </summary>
        public bool open(string ipAddress)
        {
	    IPAddress ip = System.Net.IPAddress.Parse(ipAddress);
            this.ip_end_point = new IPEndPoint(ip, SDAP_PORT_NUMBER);
            try
            {
                this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }
            catch (Exception ex)
	    {
		Console.WriteLine(ex.Message);
	    }
            try
            {
                this.socket.Bind(this.ip_end_point);
                Console.WriteLine("Bind OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Winsock error" + ex.ToString());
                return false;
            }
            return true;
        }

        public void close()
	    {
            // Shutdown errors are only printed, and the finally block makes Close run regardless.
            if (this.socket != null) {
			    try
                {
                    this.socket.Shutdown(SocketShutdown.Both);
                    Thread.Sleep(300);
                }
                catch(Exception ex)
		        {
				    Console.WriteLine(ex.Message);			
		        }
                finally
                {
                    this.socket.Close();
                }

	        }
            // Clearing the field turns a second close into a no-op, and a later read fails through
            // its catch.
            this.socket = null;
        }

        /// <summary>
        /// Unlike close, this keeps the socket object in the field; errors from Shutdown or
        /// Disconnect are only printed.
        /// </summary>
        public void disconnect()
        {
            if (this.socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Disconnect(true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        /// <summary>
        /// Returns true only for a datagram with a valid header and community that also passes the
        /// filter. False covers no waiting datagram, a socket error, invalid bytes or no prefix
        /// match, so a caller polls it repeatedly.
        /// </summary>
        public bool read(List<string> productNameFilter, 
                         out SdapPacket pack, out string matched)
        {
            pack = new SdapPacket();
            // Starts as the bound endpoint; ReceiveFrom replaces it with the sender's endpoint.
            EndPoint ep = this.ip_end_point;
            int recv = 0;
            matched = "";
            try
            {
                // Reads only when data is already queued, so the call never waits; with nothing
                // queued, pack stays all zeros and fails the header check below.
                if (this.socket.Available != 0)
	            {
                    recv = this.socket.ReceiveFrom(pack.packet, ref ep);
                    // The socket is IPv4, so this yields four bytes, which is the layout
                    // IP_ADDRESS expects.
                    pack.ipAddress = ((IPEndPoint)ep).Address.GetAddressBytes();
                }

            }
            catch (Exception ex)
	        {
				Console.WriteLine(ex.Message);
                return false;
	        }
            if (pack.isHeaderOk() && pack.isCommunityOk())
            {
                // A null filter accepts every valid packet and leaves matched empty.
                if (productNameFilter == null)
                {
                    return true;
                }
                else
                {
                    // Entries are tried in list order, and the first one that is a prefix of
                    // productName wins: with the filter "AB", "ABC" and the product name "ABC12",
                    // matched becomes "AB". An empty list rejects every packet.
                    foreach (string x in productNameFilter)
                    {
                        int length = x.Length;
                        // An entry longer than the product name is skipped, which also keeps
                        // Substring within range; an empty product name never matches.
                        if (pack.productName.Length > 0 && length <= pack.productName.Length)
                        {
                            string target = pack.productName.Substring(0, length);
                            if (x == target)
                            {
                                matched = x;
                                return true;
                            }
                        }
                    }

                }// null
            }
            return false;
        }
    }
}  // MonitorNetwork
