/*
 * Parses a core status block from a received byte array and defines relay, function and setup
 * types used for protection settings. CORE_STATUS.Set walks the block field by field and passes
 * the same ref offset to each nested type's Set. Each reader starts where the previous one stopped
 * and leaves the offset just past its own bytes. Flag words are split into booleans and handed to
 * OSAProtocol.ProcessPacketBool, while fixed-length records go to OSAProtocol.ProcessPacket at
 * their saved start. RTC_Status.Get turns the clock bytes into a DateTime and falls back to a
 * fixed date when they are out of range.
 */
namespace SMS500Communication.App.Measurement
{
    using SMS500Communication.App.APPBreakerMonitor;
    using BeldeNor;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AppProtection
    {
        public AppProtection()
        {
        }

        /// <summary>
        /// Holds one decoded core status block. The order of the properties here is not the wire
        /// order, which is set only by the sequence of reads in Set.
        /// </summary>
        public class CORE_STATUS
        {
            public ushort FramStatus { get; set; }

            public uint CoreFWVersion { get; set; }

            public AppBreakerMonitor_Info AppBreakerMonitor_Info { get; set; }

            public Motor_Trip_Status AppProtectionMotorTripEnabledStatus { get; set; }

            public Feeder_Trip_Status AppProtectionFeederTripEnabledStatus { get; set; }

            public Motor_Trip_Status AppProtectionMotorTripActiveStatus { get; set; }

            public Feeder_Trip_Status AppProtectionFeederTripActiveStatus { get; set; }

            public Motor_Trip_Status AppProtectionMotorTripStatus { get; set; }

            public Feeder_Trip_Status AppProtectionFeederTripStatus { get; set; }

            public OSAProtocol.APPPROTECTION_IO_STATUS AppProtectionIOStatus { get; set; }

            public HWFault_Status AppProtectionHWFaults { get; set; }

            public RTC_Status AppProtectionRTCStatus { get; set; }

            public OSComms.AppProtection_Comms_Status CommsStatus { get; set; }

            public AppPilotTag_Tag[] AppProtectionPilotTagsStatus { get; set; }

            /// <summary>
            /// Byte length of the whole block. Three 4-byte motor words and three 4-byte feeder
            /// words give 24 bytes, and the nested records, the two zero-length pilot tags, 2 bytes
            /// for FramStatus and 4 for CoreFWVersion are added to that. The sum does not depend on
            /// order, so any field added to or removed from Set must be matched here.
            /// </summary>
            public static ushort size = (ushort)(Motor_Trip_Status.size * 3 +
                    Feeder_Trip_Status.size * 3 +
                    OSAProtocol.APPPROTECTION_IO_STATUS.size +
                    HWFault_Status.size +
                    RTC_Status.size +
                    OSComms.AppProtection_Comms_Status.size +
                    AppPilotTag_Tag.size * 2 +
                    APPBreakerMonitor.AppBreakerMonitor_Info.size +
                    2 +
                    4);

            public CORE_STATUS()
            {
                // Set writes indices 0 and 1 directly, so the array must already hold two slots
                // before Set runs.
                this.AppProtectionPilotTagsStatus = new AppPilotTag_Tag[2];
            }

            /// <summary>
            /// Reads the block starting at startOffset and leaves startOffset just past the last
            /// field read. Each nested Set returns a new object, and that object is what gets
            /// stored; the temporary instance it is called on is discarded. Reordering these calls
            /// changes which bytes each field is read from.
            /// </summary>
            internal CORE_STATUS Set(byte[] data, ref ushort startOffset)
            {
                // Enabled, active and trip flags arrive as three motor/feeder pairs of 4-byte
                // words, 24 bytes in all before the IO status.
                this.AppProtectionMotorTripEnabledStatus = new Motor_Trip_Status().Set(data, ref startOffset);
                this.AppProtectionFeederTripEnabledStatus = new Feeder_Trip_Status().Set(data, ref startOffset);

                this.AppProtectionMotorTripActiveStatus = new Motor_Trip_Status().Set(data, ref startOffset);
                this.AppProtectionFeederTripActiveStatus = new Feeder_Trip_Status().Set(data, ref startOffset);

                this.AppProtectionMotorTripStatus = new Motor_Trip_Status().Set(data, ref startOffset);
                this.AppProtectionFeederTripStatus = new Feeder_Trip_Status().Set(data, ref startOffset);

                this.AppProtectionIOStatus = new OSAProtocol.APPPROTECTION_IO_STATUS().Set(data, ref startOffset);

                this.AppProtectionHWFaults = new HWFault_Status().Set(data, ref startOffset);

                this.AppProtectionRTCStatus = new RTC_Status().Set(data, ref startOffset);

                this.CommsStatus = new OSComms.AppProtection_Comms_Status().Set(data, ref startOffset);

                // Pilot tags have size 0, so both reads start at the same offset and leave it
                // unchanged.
                this.AppProtectionPilotTagsStatus[0] = new AppPilotTag_Tag().Set(data, ref startOffset);
                this.AppProtectionPilotTagsStatus[1] = new AppPilotTag_Tag().Set(data, ref startOffset);

                // BitConverter reads in the host's byte order. FramStatus takes 2 bytes and
                // CoreFWVersion the 4 after it, and each read is followed by a manual advance
                // because neither goes through a nested reader.
                this.FramStatus = BitConverter.ToUInt16(data, startOffset);
                startOffset += 2;

                this.CoreFWVersion = BitConverter.ToUInt32(data, startOffset);
                startOffset += 4;

                // Breaker monitor info is the last field read, after the firmware version, even
                // though size lists it earlier.
                AppBreakerMonitor_Info = new AppBreakerMonitor_Info().Set(data, ref startOffset);

                return this;
            }
        }

        /// <summary>
        /// Motor protection flags decoded from one 4-byte word. The class declares 32 flags,
        /// matching the 32 bits of that word.
        /// </summary>
        public class Motor_Trip_Status
        {
            public bool MUnderVoltage { get; set; }

            public bool MOverVoltage { get; set; }

            public bool MVoltagePhaseLoss { get; set; }

            public bool MUnderCurrent { get; set; }

            public bool MPhaseCurrentUnbalance { get; set; }

            public bool MNPSVoltage { get; set; }

            public bool MMotorTherm { get; set; }

            public bool MCBFail { get; set; }

            public bool MGNDINTOC { get; set; }

            public bool MGNDDTLOC { get; set; }

            public bool MGNDDTLSEF { get; set; }

            public bool MPressure { get; set; }

            public bool MStartsPHTimeBetween { get; set; }

            public bool MPhaseDirOC { get; set; }

            public bool MOverFreq { get; set; }

            public bool MUnderFreq { get; set; }

            public bool MPilotProt { get; set; }

            public bool MEarthFaultLockout { get; set; }

            public bool MRUNSTALLDet { get; set; }

            public bool MINSFailDet { get; set; }

            public bool MVoltSYMDet { get; set; }

            public bool MVacuumLeakProt { get; set; }

            public bool MCBMaintenance { get; set; }

            public bool MMEnableFutureUse0 { get; set; }
            public bool MMEnableFutureUse1 { get; set; }
            public bool MMEnableFutureUse2 { get; set; }
            public bool MMEnableFutureUse3 { get; set; }
            public bool MMEnableFutureUse4 { get; set; }
            public bool MMEnableFutureUse5 { get; set; }

            public bool MSensDirPwr { get; set; }
            public bool MNeutralOV { get; set; }
            public bool MNeutralDirCurrent { get; set; }

            public static ushort size = 0x4;

            /// <summary>
            /// Reads a 32-bit word and converts its low 16 bits, then its high 16 bits, with
            /// Common.ConvertToBool, joining the results in that order. For the word 0x00010002,
            /// the low half 0x0002 is converted first and the high half 0x0001 second. The offset
            /// moves by 4 before the flags go to ProcessPacketBool, which returns a new instance.
            /// </summary>
            internal Motor_Trip_Status Set(byte[] data, ref ushort startOffset)
            {
                var UInt_BoolStatus = BitConverter.ToUInt32(data, startOffset);

                var listResults = new List<bool>();
                listResults.AddRange(Common.ConvertToBool((ushort)UInt_BoolStatus).ToList());
                listResults.AddRange(Common.ConvertToBool((ushort)(UInt_BoolStatus >> 16)).ToList());
                startOffset += size;

                return OSAProtocol.ProcessPacketBool<Motor_Trip_Status>(listResults.ToArray());
            }

        }

        /// <summary>
        /// Feeder protection flags with the same 4-byte layout and decoding as Motor_Trip_Status.
        /// It also declares 32 flags.
        /// </summary>
        public class Feeder_Trip_Status
        {
            public bool FUnderVoltage { get; set; }

            public bool FOverVoltage { get; set; }

            public bool FVoltagePhaseLoss { get; set; }

            public bool FUnderCurrent { get; set; }

            public bool FBrokenConductor { get; set; }

            public bool FLoadUnbalance { get; set; }

            public bool FNPSOC { get; set; }

            public bool FNPSVoltage { get; set; }

            public bool FFeederTherm { get; set; }

            public bool FCBFail { get; set; }

            public bool FGNDINTOC { get; set; }

            public bool FGNDDTLOC { get; set; }

            public bool FPhaseINSTOC { get; set; }

            public bool FPhaseDTLOC { get; set; }

            public bool FGNDINSTSEF { get; set; }

            public bool FGNDDTLSEF { get; set; }

            public bool FCOLDLoad { get; set; }

            public bool FPressure { get; set; }

            public bool F_2nDHarmonicRestrain { get; set; }

            public bool FPilotProt { get; set; }

            public bool FEarthFaultLockout { get; set; }

            public bool FFEnableFutureUse0 { get; set; }
            public bool FFEnableFutureUse1 { get; set; }
            public bool FFEnableFutureUse2 { get; set; }
            public bool FFEnableFutureUse3 { get; set; }

            public bool FVoltDependOC { get; set; }

            public bool FNeutralOV { get; set; }

            public bool FHighZEarthFault { get; set; }

            public bool FAR { get; set; }

            public bool FOverFluxing { get; set; }

            public bool FHighSetDiff { get; set; }

            public bool FBiasedDiff { get; set; }

            public static ushort size = 0x4;

            /// <summary>
            /// Same steps as Motor_Trip_Status.Set: low half first, then high half, then a 4-byte
            /// advance.
            /// </summary>
            internal Feeder_Trip_Status Set(byte[] data, ref ushort startOffset)
            {
                var UInt_BoolStatus = BitConverter.ToUInt32(data, startOffset);

                var listResults = new List<bool>();
                listResults.AddRange(Common.ConvertToBool((ushort)UInt_BoolStatus).ToList());
                listResults.AddRange(Common.ConvertToBool((ushort)(UInt_BoolStatus >> 16)).ToList());
                startOffset += size;

                return OSAProtocol.ProcessPacketBool<Feeder_Trip_Status>(listResults.ToArray());
            }

        }


        /// <summary>
        /// Ten 32-bit fields give 10 × 4 = 40 bytes, which is the 0x28 in size.
        /// </summary>
        public class HWFault_Status
        {
            public uint CoreStatus { get; set; }

            public uint DSPPass { get; set; }

            public uint DSPFail { get; set; }

            public uint HUBPass { get; set; }

            public uint HUBFail { get; set; }

            public uint PilotPass { get; set; }

            public uint PilotFail { get; set; }

            public uint BMDPass { get; set; }

            public uint BMDFail { get; set; }

            public uint Password { get; set; }

            public static ushort size = 0x28;

            /// <summary>
            /// Saves the start, advances the shared offset by the fixed 40 bytes, and lets
            /// ProcessPacket fill the record from the saved start. The step comes from size, not
            /// from how much ProcessPacket actually reads.
            /// </summary>
            internal HWFault_Status Set(byte[] data, ref ushort startOffset)
            {
                var readStartOffset = startOffset;
                startOffset += size;
                return OSAProtocol.ProcessPacket<HWFault_Status>(data, readStartOffset);
            }
        }

        /// <summary>
        /// The status of one pilot tag. It holds no fields, so it takes up no bytes of the block.
        /// </summary>
        public class AppPilotTag_Tag
        {
            public static ushort size = 0;

            /// <summary>
            /// Advances the offset by size, which is 0, and builds the tag from the current
            /// position.
            /// </summary>
            internal AppPilotTag_Tag Set(byte[] data, ref ushort startOffset)
            {
                var readStartOffset = startOffset;
                startOffset += size;
                return OSAProtocol.ProcessPacket<AppPilotTag_Tag>(data, readStartOffset);
            }
        }

        /// <summary>
        /// Eight signed clock bytes, one per field, for 8 bytes in all. RTC_MS and RTC_DOW are
        /// read, but Get does not use them.
        /// </summary>
        public class RTC_Status
        {
            public sbyte RTC_MS { get; set; }

            public sbyte RTC_SS { get; set; }

            public sbyte RTC_MM { get; set; }

            public sbyte RTC_HH { get; set; }

            public sbyte RTC_DOW { get; set; }

            public sbyte RTC_DOM { get; set; }

            public sbyte RTC_MNTH { get; set; }

            public sbyte RTC_YRS { get; set; }

            public static ushort size = 0x8;

            /// <summary>
            /// Same save, advance and parse pattern as HWFault_Status.Set, with an 8-byte step.
            /// </summary>
            internal RTC_Status Set(byte[] data, ref ushort startOffset)
            {
                var readStartOffset = startOffset;
                startOffset += size;
                return OSAProtocol.ProcessPacket<RTC_Status>(data, readStartOffset);
            }

            /// <summary>
            /// Returns 1 Jan 2000 when seconds, minutes, hours, day, month or year falls outside
            /// the range tested below. Negative bytes are caught by the lower-bound tests. Accepted
            /// ranges are seconds and minutes 0-59, hours 0-23, day 1 to the month's length, month
            /// 1-12 and year 1-98, which counts from 2000.
            /// </summary>
            public DateTime Get()
            {
                if (RTC_SS < 0 || RTC_SS >= 60)
                {
                    return new DateTime(2000, 01, 01);
                }
                if (RTC_MM < 0 || RTC_MM >= 60)
                {
                    return new DateTime(2000, 01, 01);
                }
                if (RTC_HH < 0 || RTC_HH >= 24)
                {
                    return new DateTime(2000, 01, 01);
                }
                // This rough 1-31 test is narrowed by the month-length check further down.
                if (RTC_DOM <= 0 || RTC_DOM >= 32)
                {
                    return new DateTime(2000, 01, 01);
                }
                if (RTC_MNTH <= 0 || RTC_MNTH >= 13)
                {
                    return new DateTime(2000, 01, 01);
                }
                if (RTC_YRS <= 0 || RTC_YRS >= 99)
                {
                    return new DateTime(2000, 01, 01);
                }
                // The DateTime constructor throws on a day past the end of the month, so this
                // check turns such values into the fallback instead. Day 31 in month 4 fails
                // against 30 days, while day 29 in month 2 of year 24 passes because 2024 is a
                // leap year.
                if (RTC_DOM > DateTime.DaysInMonth(2000 + RTC_YRS, RTC_MNTH))
                {
                    return new DateTime(2000, 01, 01);
                }
                // Year bytes count from 2000, so RTC_YRS 24 gives 2024. Milliseconds are not
                // applied.
                return new DateTime(2000 + RTC_YRS, RTC_MNTH, RTC_DOM, RTC_HH, RTC_MM, RTC_SS);
            }
        }

        /// <summary>
        /// Relays K1 to K5 are numbered from 0, and APPKRELAYS_RELAYS_MAX equals their count, 5.
        /// </summary>
        public enum APPKRELAYS_RELAY : byte
        {
            APPKRELAYS_K1 = 0,
            APPKRELAYS_K2 = 1,
            APPKRELAYS_K3 = 2,
            APPKRELAYS_K4 = 3,
            APPKRELAYS_K5 = 4,
            APPKRELAYS_RELAYS_MAX = 5
        };

        /// <summary>
        /// Functions are numbered from 0, and APPKPROTECTION_FUNCTIONS_MAX equals their count, 4.
        /// </summary>
        public enum FunctionList : byte
        {
            APPPROTECTION_LOWSET_OVERVOLTAGE = 0,
            APPPROTECTION_HIGHSET_OVERVOLTAGE = 1,
            APPPROTECTION_LOWSET_UNDERVOLTAGE = 2,
            APPPROTECTION_HIGHSET_UNDERVOLTAGE = 3,
            APPKPROTECTION_FUNCTIONS_MAX = 4
        };

        /// <summary>
        /// Settings and state of one protection function. size gives each setup a fixed block
        /// length of 34 bytes (0x22).
        /// </summary>
        public class ProtectionFunctionSetup
        {
            public FunctionList functionName { get; set; }

            public float thresholdValue { get; set; }

            public uint timeValue { get; set; }

            public float hysteresisValue { get; set; }

            public uint timeHysteresisReset { get; set; }

            public uint timeStartDelay { get; set; }

            public uint timeAutoResetDelay { get; set; }

            public float pfunctionVariable { get; set; }

            public APPKRELAYS_RELAY kRelay { get; set; }

            private byte enableActiveSettings { get; set; }

            public bool functionComparison { get; set; }

            public bool functionTime { get; set; }

            public bool functionEnabledState { get; set; }

            public bool functionBlockState { get; set; }

            public bool functionAlarmState { get; set; }

            public bool functionTripState { get; set; }

            public bool functionReset { get; set; }
            public bool functionKRelayActivate { get; set; }

            public static ushort size = 0x22;
        }

        /// <summary>
        /// Holds four function setups, one for each FunctionList value below the MAX entry.
        /// </summary>
        public class DATA_STRUCTURE
        {
            public ProtectionFunctionSetup lowSetOverVoltage { get; set; }
            public ProtectionFunctionSetup highSetOverVoltage { get; set; }
            public ProtectionFunctionSetup lowSetUnderVoltage { get; set; }
            public ProtectionFunctionSetup highSetUnderVoltage { get; set; }

            /// <summary>
            /// Four 34-byte setups give 4 × 34 = 136 bytes.
            /// </summary>
            public static ushort size = (ushort)(ProtectionFunctionSetup.size * 4);

            public DATA_STRUCTURE()
            {
            }

            internal DATA_STRUCTURE Set(byte[] data, ref ushort startOffset)
            {
                return this;
            }
        }
    }
}
