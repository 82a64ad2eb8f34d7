/*
 * Builds VMA adjustment and service commands in an array shared with the caller, and decodes the
 * probe-offset reply from that same array. Every public builder begins with setCommand. setCommand
 * rewrites bytes 0 and 1 and puts length back to 2, so each build replaces the previous command in
 * the array. The builder then appends its parameters through addByte, addInt16 or addInt32. Each
 * of these writes at index length and then advances it, so the parameters go out in call order.
 * dataLength reports the result. The out overload of jigGetProbeOffset reads whatever reply has
 * since been placed into the shared array.
 */
using System;

namespace MonitorNetwork
{
    /// <summary>
    /// Builds one VMA adjustment or service command at a time into a byte array owned by the
    /// caller: data[0] is the command group, data[1] the item, then the parameters, values of more
    /// than one byte high byte first. Each builder sets length to the bytes it wrote.
    /// </summary>
    public class VmaContainer : ISdcpContainer
    {
        /// <summary>
        /// Every write goes to index length with no check of the array size. The array must
        /// therefore hold the longest command, which is 8 bytes: two command bytes plus three
        /// 16-bit values.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Holds the number of bytes written since the last setCommand. It keeps the value given to
        /// the constructor only until the first builder runs.
        /// </summary>
        private ushort length;

        private const byte CMD_ADJUSTMENT = 0x10;
        private const byte CMD_SERVICE = 0x20;

        private const byte CMD_ADJUSTMENT_ADJ_MODE = 0x01;
        private const byte CMD_ADJUSTMENT_SERVICE_ADJ_MODE = 0x02;
        private const byte CMD_ADJUSTMENT_UF_ADJ_MODE = 0x03;
        private const byte CMD_ADJUSTMENT_UF_POS = 0x04;
        private const byte CMD_ADJUSTMENT_UF_TARGET = 0x05;
        private const byte CMD_ADJUSTMENT_UF_MEAS = 0x06;
        private const byte CMD_ADJUSTMENT_UF_CALC_MATRIX = 0x07;
        private const byte CMD_ADJUSTMENT_UF_PROBE_SENSE_POS = 0x08;
        private const byte CMD_ADJUSTMENT_UF_PROBE_SENSE_SIZE = 0x09;
        private const byte CMD_ADJUSTMENT_UF_PROBE_SENSE = 0x0A;
        private const byte CMD_ADJUSTMENT_GET_PROBE_OFFSET = 0x0B;

        private const byte CMD_SERVICE_UPGRADE_CHUNK = 0x01;
        private const byte CMD_SERVICE_UPGRADE_KERNEL = 0x02;
        private const byte CMD_SERVICE_UPGRADE_FPGA = 0x03;
        private const byte CMD_SERVICE_UPGRADE_RESTART = 0x04;
        private const byte CMD_SERVICE_GET_RTC = 0x05;
        private const byte CMD_SERVICE_GET_CONTROL_SOFTWARE_VERSION = 0x06;
        private const byte CMD_SERVICE_GET_KERNEL_VERSION = 0x07;
        private const byte CMD_SERVICE_GET_FPGA1_VERSION = 0x08;
        private const byte CMD_SERVICE_GET_FPGA2_VERSION = 0x09;
        private const byte CMD_SERVICE_GET_FPGA_CORE_VERSION = 0x0A;

        /// <summary>
        /// dt is held, not copied: builders write straight into the caller's array.
        /// </summary>
        public VmaContainer(ref byte[] dt, ushort len)
        {
            data = dt;
            length = len;
        }

        /// <summary>
        /// The setter ignores its value, so only the builders change length.
        /// </summary>
        public ushort dataLength
        {
            get { return (length); }
            set {; }
        }

        private void setCommand(byte group, byte item)
        {
            data[0] = group;
            data[1] = item;
            length = 2;
        }
        private void addByte(byte value)
        {
            data[length] = value;
            length += 1;
        }
        /// <summary>
        /// Only the low 16 bits of value are kept. For example, 3127 is written as 0C 37 and -1 as
        /// FF FF. A value beyond 16 bits loses its upper bits: 70000 (0x11170) goes out as 11 70.
        /// </summary>
        private void addInt16(Int32 value)
        {
            data[length] = (byte)(value >> 8);
            data[length + 1] = (byte)value;
            length += 2;
        }
        /// <summary>
        /// Writes the upper 16 bits first, so 0x01020304 becomes 01 02 03 04. The shift by 16 is
        /// arithmetic, but addInt16 keeps only the low 16 bits, so sign bits in the upper half
        /// never reach the array.
        /// </summary>
        private void addInt32(Int32 value)
        {
            addInt16(value >> 16);
            addInt16(value);
        }

        //ADJUSTMENT
        public void jigAdjMode(byte md)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_ADJ_MODE);
            addByte(md);
        }

        public void jigServiceAdjMode(byte md)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_SERVICE_ADJ_MODE);
            addByte(md);
        }

        public void jigUfAdjMode(byte md)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_ADJ_MODE);
            addByte(md);
        }

        /// <summary>
        /// Writes each coordinate as 16 bits, so length ends at 6.
        /// </summary>
        public void jigUfPos(Int32 h, Int32 v)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_POS);
            addInt16(h);
            addInt16(v);
        }

        /// <summary>
        /// Takes three 16-bit values, so length ends at 8. For example, (3127, -1, 258) gives 10 05
        /// 0C 37 FF FF 01 02.
        /// </summary>
        public void jigUfTarget(Int32 x, Int32 y, Int32 Y)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_TARGET);
            addInt16(x);
            addInt16(y);
            addInt16(Y);
        }

        public void jigUfMeas(Int32 x, Int32 y, Int32 Y)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_MEAS);
            addInt16(x);
            addInt16(y);
            addInt16(Y);
        }

        /// <summary>
        /// Sends only the group and item, so length is 2.
        /// </summary>
        public void jigUfCalcMatrix()
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_CALC_MATRIX);
        }

        public void jigUfProbeSensePos(Int32 x, Int32 y)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_PROBE_SENSE_POS);
            addInt16(x);
            addInt16(y);
        }

        public void jigUfProbeSenseSize(Int32 width, Int32 height)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_PROBE_SENSE_SIZE);
            addInt16(width);
            addInt16(height);
        }

        public void jigUfProbeSense(byte stat)
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_UF_PROBE_SENSE);
            addByte(stat);
        }

        /// <summary>
        /// Builds only the two-byte request. The overload below decodes the reply after it has been
        /// written over this request in the shared array.
        /// </summary>
        public void jigGetProbeOffset()
        {
            setCommand(CMD_ADJUSTMENT, CMD_ADJUSTMENT_GET_PROBE_OFFSET);
        }

        /// <summary>
        /// Decodes the reply to jigGetProbeOffset: x, y and Y as signed 16-bit values after the two
        /// command bytes.
        /// </summary>
        public void jigGetProbeOffset(out Int32 x, out Int32 y, out Int32 Y)
        {
            // The cast to Int16 restores the sign. FF E5 is 0xFFE5, which as an Int16 is -27, and
            // 80 00 gives -32768. Without the cast, the same bytes would read as 65509 and 32768.
            x = (Int16)((data[2] << 8) | data[3]);
            y = (Int16)((data[4] << 8) | data[5]);
            Y = (Int16)((data[6] << 8) | data[7]);
        }

        //SERVICE
        public void serviceUpgradeChunk(int no)
        {
            // The chunk number goes out as four bytes, so length becomes 6.
            setCommand(CMD_SERVICE, CMD_SERVICE_UPGRADE_CHUNK);
            addInt32(no);
        }

        public void serviceUpgradeKernel(int size)
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_UPGRADE_KERNEL);
            addInt32(size);
        }

        public void serviceUpgradeFPGA(int size)
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_UPGRADE_FPGA);
            addInt32(size);
        }

        /// <summary>
        /// The restart command carries no parameter, so the data is just the group and item.
        /// </summary>
        public void serviceUpgradeRestart()
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_UPGRADE_RESTART);
        }

        public void serviceGetRTC()
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_GET_RTC);
        }

        /// <summary>
        /// Sends only the group and item. The callers shown read the version text from the reply,
        /// starting just after the two echoed command bytes.
        /// </summary>
        public void GetControlSoftwareVersion()
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_GET_CONTROL_SOFTWARE_VERSION);
        }

        public void GetKernelVersion()
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_GET_KERNEL_VERSION);
        }

        public void GetFPGA1Version()
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_GET_FPGA1_VERSION);
        }

        public void GetFPGA2Version()
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_GET_FPGA2_VERSION);
        }

        public void GetFPGACoreVersion()
        {
            setCommand(CMD_SERVICE, CMD_SERVICE_GET_FPGA_CORE_VERSION);
        }
    }
}
