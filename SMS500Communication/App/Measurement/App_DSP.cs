/*
 * Decodes a DSP status block and two measurement packets from received byte arrays. DSP_STATUS.Set
 * reads its parts in sequence through a shared ref offset, the same way the AppProtection readers
 * do, and ends with a 4-byte firmware version. The measurement classes instead have static Set
 * methods that pass the whole packet to OSAProtocol.ProcessPacket, starting just after the packet
 * header. One class takes 16-bit readings and the other 32-bit float values.
 */
namespace SMS500Communication.App.Measurement
{
    using BeldeNor;
    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class DSP_STATUS
    {
        public OSComms.COMMS_STATUS CommsStatus;
        public DSP_STATUS_BITS DSPStatusBits;
        public uint DSPFWVersion;

        /// <summary>
        /// Adds the comms status size, the 4-byte status word and the 4-byte firmware version.
        /// </summary>
        public static ushort size = (ushort)(OSComms.COMMS_STATUS.size + DSP_STATUS_BITS.size + 4);

        /// <summary>
        /// Reads comms status, then status bits, then the firmware version, each starting where the
        /// previous one stopped. The version needs a manual 4-byte advance because it is read
        /// directly.
        /// </summary>
        internal DSP_STATUS Set(byte[] data, ref ushort startOffset)
        {
            CommsStatus = new OSComms.COMMS_STATUS().Set(data, ref startOffset);
            DSPStatusBits = new DSP_STATUS_BITS().Set(data, ref startOffset);
            DSPFWVersion = BitConverter.ToUInt32(data, startOffset);
            startOffset += 4;
            return this;
        }
    }

    /// <summary>
    /// Sixteen private flags, filled from the first 16 bits of a 4-byte status word.
    /// </summary>
    public class DSP_STATUS_BITS
    {
        private bool Pilot00 { get; set; }

        private bool Pilot01 { get; set; }

        private bool LERVacuum { get; set; }

        private bool PT100Sw0 { get; set; }

        private bool PT100Sw1 { get; set; }

        private bool CTRangeSelect00 { get; set; }

        private bool CTRangeSelect01 { get; set; }

        private bool FrequencySelect { get; set; }

        private bool SDRAMCheck { get; set; }

        private bool SetupCheck { get; set; }

        private bool RunCheck { get; set; }

        private bool ADCTimeout { get; set; }

        private bool FutureUse01 { get; set; }

        private bool FutureUse02 { get; set; }

        private bool FutureUse03 { get; set; }

        private bool FutureUse04 { get; set; }

        public static ushort size = 0x4;

        /// <summary>
        /// Reads only the first two bytes as a ushort, in host byte order, and converts them to
        /// flags. The offset still moves by the full 4 bytes so the next reader starts after the
        /// whole word; the other two bytes are not examined.
        /// </summary>
        internal DSP_STATUS_BITS Set(byte[] data, ref ushort startOffset)
        {
            var UShort_BoolStatus = BitConverter.ToUInt16(data, startOffset);

            var listResults = new List<bool>();
            listResults.AddRange(Common.ConvertToBool(UShort_BoolStatus).ToList());
            startOffset += size;

            return OSAProtocol.ProcessPacketBool<DSP_STATUS_BITS>(listResults.ToArray());
        }
    }

    /// <summary>
    /// Measurement packet made of 16-bit signed values.
    /// </summary>
    public class APPMEASUREMENTS
    {
        public short PilotForwardRes { get; private set; }

        public short PilotReverseRes { get; private set; }

        public short Pressure { get; private set; }

        public short LER1 { get; private set; }

        public short LER2 { get; set; }

        public short LER3 { get; set; }

        public short Vacuum1 { get; set; }

        public short Vacuum2 { get; set; }

        public short Vacuum3 { get; set; }

        public short Channel6 { get; set; }

        public short Temperature1 { get; set; }

        public short Temperature2 { get; set; }

        public short Temperature3 { get; set; }

        public short Temperature4 { get; set; }

        public short Temperature5 { get; set; }

        public short Temperature6 { get; set; }

        public short OverCurrent1 { get; set; }

        public short OverCurrent2 { get; set; }

        public short OverCurrent3 { get; set; }

        public short OverCurrent4 { get; set; }

        public short Channel17 { get; set; }

        public short Channel18 { get; set; }

        public short MeasureCurrent1 { get; set; }

        public short MeasureCurrent2 { get; set; }

        public short MeasureCurrent3 { get; set; }

        public short MeasureVoltage1 { get; set; }

        public short MeasureVoltage2 { get; set; }

        public short MeasureVoltage3 { get; set; }

        public short OCAngle1 { get; set; }

        public short OCAngle2 { get; set; }

        public short OCAngle3 { get; set; }

        public short OCAngle4 { get; set; }

        public short MCTAngle1 { get; set; }

        public short MCTAngle2 { get; set; }

        public short MCTAngle3 { get; set; }

        public short MVTAngle1 { get; set; }

        public short MVTAngle2 { get; set; }

        public short MVTAngle3 { get; set; }

        public short Frequency { get; set; }

        public short[] FutureUse { get; set; }

        /// <summary>
        /// 39 named shorts (78 bytes) plus the ten FutureUse shorts (20 bytes) make 98.
        /// </summary>
        public static ushort size = 98;

        public APPMEASUREMENTS()
        {
            // Ten slots, matching the 20 bytes counted in size.
            FutureUse = new Int16[10];
        }

        /// <summary>
        /// Parses from PACKET_HEADER_SIZE so the header bytes are skipped. Unlike the ref-offset
        /// readers, it takes no position and returns a new object.
        /// </summary>
        internal static APPMEASUREMENTS Set(byte[] data)
        {
            return OSAProtocol.ProcessPacket<APPMEASUREMENTS>(data, OSAProtocol.PACKET_HEADER_SIZE);
        }

    }

    /// <summary>
    /// Float form of the measurement packet. It has no Channel6, Channel17, Channel18 or FutureUse
    /// fields.
    /// </summary>
    public class APPMEASUREMENTS_CALC
    {
        /// <summary>
        /// 36 floats × 4 bytes = 144, which is 0x90.
        /// </summary>
        public static ushort Size = 0x90;

        public float PilotForwardRes { get; private set; }

        public float PilotReverseRes { get; private set; }

        public float Pressure { get; private set; }

        public float LER1 { get; private set; }
        public float LER2 { get; set; }
        public float LER3 { get; set; }

        public float Vacuum1 { get; set; }
        public float Vacuum2 { get; set; }
        public float Vacuum3 { get; set; }

        public float Temperature1 { get; set; }
        public float Temperature2 { get; set; }
        public float Temperature3 { get; set; }
        public float Temperature4 { get; set; }
        public float Temperature5 { get; set; }
        public float Temperature6 { get; set; }

        public float OverCurrent1 { get; set; }
        public float OverCurrent2 { get; set; }
        public float OverCurrent3 { get; set; }
        public float OverCurrent4 { get; set; }

        public float MeasureCurrent1 { get; set; }
        public float MeasureCurrent2 { get; set; }
        public float MeasureCurrent3 { get; set; }

        public float MeasureVoltage1 { get; set; }
        public float MeasureVoltage2 { get; set; }
        public float MeasureVoltage3 { get; set; }

        public float OCAngle1 { get; set; }
        public float OCAngle2 { get; set; }
        public float OCAngle3 { get; set; }
        public float OCAngle4 { get; set; }

        public float MCTAngle1 { get; set; }
        public float MCTAngle2 { get; set; }
        public float MCTAngle3 { get; set; }

        public float MVTAngle1 { get; set; }
        public float MVTAngle2 { get; set; }
        public float MVTAngle3 { get; set; }

        public float Frequency { get; set; }

        public APPMEASUREMENTS_CALC()
        {
        }

        /// <summary>
        /// Same header-skipping parse as APPMEASUREMENTS.Set, but the result holds floats.
        /// </summary>
        internal static APPMEASUREMENTS_CALC Set(byte[] data)
        {
            return OSAProtocol.ProcessPacket<APPMEASUREMENTS_CALC>(data, OSAProtocol.PACKET_HEADER_SIZE);
        }

    }
}
