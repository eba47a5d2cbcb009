/*
 * Maps fixed-size binary blocks exchanged with a device into settings, status, factory and
 * firmware objects. Every Set method takes the shared buffer and a ref offset, reads its block at
 * that offset and moves the offset forward by the block's size, so a caller can read blocks one
 * after another. Settings, Settings_B and Status hand parsing to OSAProtocol.ProcessPacket, while
 * FactorySetup and FirmwareSetup read their fields by hand. The two settings classes can also be
 * written back: GetClassData serializes the fields in block order and appends a CRC-16-CCITT
 * checksum computed over them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace SMS500Communication.DTO
{
    public class OBLETIA
    {
        [DefaultPropertyAttribute("Name")]
        public class Settings
        {
            /// <summary>
            /// Block length in bytes. Set moves the caller's offset forward by this fixed amount,
            /// separately from the parse itself.
            /// </summary>
            private static ushort size = 20;

            /// <summary>
            /// Category and Description attributes group and describe these properties when they
            /// are shown in a property grid.
            /// </summary>
            [CategoryAttribute("Settings"), DescriptionAttribute("0xAA = Defaults loaded (0x55 = Settings changed via user)")]
            public Byte status { get; private set; }
            [CategoryAttribute("Settings"), DescriptionAttribute("Changed by Factory = 1 or User = 2")]
            public Byte modifiedBy { get; private set; }
            [CategoryAttribute("Settings"), DescriptionAttribute("Trip threshold in milliamps")]
            public UInt16 threshold { get; set; }
            [CategoryAttribute("Settings"), DescriptionAttribute("Trip time type(either curves or definite time lag)")]
            public UInt16 time { get; set; }
            [CategoryAttribute("Settings"), DescriptionAttribute("Real time recording period")]
            public Byte RTRecordCycle { get; private set; }
            [CategoryAttribute("Settings"), DescriptionAttribute("Has the relay tripped")]
            public Byte tripState { get; private set; }
            [CategoryAttribute("Settings"), DescriptionAttribute("Time multiplier applied to trip times as specified in time")]
            public UInt16 timeMultiplier { get; private set; }
            /// <summary>
            /// Reserved words are still serialized, so the written block keeps its fixed layout.
            /// </summary>
            private UInt16 future00 { get; set; }
            private UInt16 future01 { get; set; }
            private UInt16 future02 { get; set; }
            private UInt16 future03 { get; set; }
            /// <summary>
            /// GetClassData does not write this stored value; it computes a new checksum over the
            /// preceding bytes instead.
            /// </summary>
            private UInt16 crc { get; set; }

            public Settings()
            {
                // A new instance starts with these two values, which GetClassData writes as the
                // first two bytes.
                status = 0x55;
                modifiedBy = 0x01;
            }
            internal Settings Set(byte[] data, ref ushort startOffset)
            {
                // The offset is copied before it is advanced, so parsing starts at the block's
                // beginning while the caller's offset already points to the next block.
                var offset = startOffset;
                startOffset += size;
                // The result is whatever ProcessPacket returns; this method does not fill the
                // instance it is called on.
                return OSAProtocol.ProcessPacket<Settings>(data, offset);
            }
            internal List<byte> GetClassData()
            {
                // Write order is status, modifiedBy, threshold, time, RTRecordCycle, tripState,
                // timeMultiplier and four reserved words: 2+2+2+1+1+2+8 = 18 bytes before the
                // checksum. BitConverter writes words in machine byte order.
                var writeData = new List<byte>() { status, modifiedBy };
                writeData.AddRange(BitConverter.GetBytes(threshold));
                writeData.AddRange(BitConverter.GetBytes(time));
                writeData.Add(RTRecordCycle);
                writeData.Add(tripState);
                writeData.AddRange(BitConverter.GetBytes(timeMultiplier));
                writeData.AddRange(BitConverter.GetBytes(future00));
                writeData.AddRange(BitConverter.GetBytes(future01));
                writeData.AddRange(BitConverter.GetBytes(future02));
                writeData.AddRange(BitConverter.GetBytes(future03));
                // The checksum covers every byte already in the list, so any new field must be
                // added before this step.
                writeData.AddRange(OSCommsCRC.Calculate(writeData, OSCommsCRC.Type.CRC_16_CCITT));
                return writeData;
            }
        }
        public class Settings_B
        {
            private static ushort size = 20;

            [CategoryAttribute("Settings_B"), DescriptionAttribute("0xAA = Defaults loaded (0x55 = Settings changed via user)")]
            public Byte status { get; private set; }
            [CategoryAttribute("Settings_B"), DescriptionAttribute("Changed by Factory = 1 or User = 2")]
            public Byte modifiedBy { get; private set; }
            [CategoryAttribute("Settings_B"), DescriptionAttribute("User defined threshold")]
            public UInt16 userThreshold1 { get; set; }
            [CategoryAttribute("Settings_B"), DescriptionAttribute("User defined threshold")]
            public UInt16 userThreshold2 { get; set; }
            [CategoryAttribute("Settings_B"), DescriptionAttribute("User defined definite time lag")]
            public UInt16 userTime1 { get; set; }
            [CategoryAttribute("Settings_B"), DescriptionAttribute("User defined definite time lag")]
            public UInt16 userTime2 { get; set; }
            private UInt16 future00 { get; set; }
            private UInt16 future01 { get; set; }
            private UInt16 future02 { get; set; }
            private UInt16 future03 { get; set; }
            private UInt16 crc { get; set; }

            public Settings_B()
            {
                status = 0x55;
                modifiedBy = 0x01;
            }
            /// <summary>
            /// Uses the same offset handling as Settings.Set: it copies the offset, advances the
            /// caller's offset by 20 and returns ProcessPacket's result.
            /// </summary>
            internal Settings_B Set(byte[] data, ref ushort startOffset)
            {
                var offset = startOffset;
                startOffset += size;
                return OSAProtocol.ProcessPacket<Settings_B>(data, offset);
            }
            internal List<byte> GetClassData()
            {
                // Write order is status, modifiedBy, two thresholds, two times and four reserved
                // words: 2+4+4+8 = 18 bytes before the checksum, the same length as Settings.
                var writeData = new List<byte>() { status, modifiedBy };
                writeData.AddRange(BitConverter.GetBytes(userThreshold1));
                writeData.AddRange(BitConverter.GetBytes(userThreshold2));
                writeData.AddRange(BitConverter.GetBytes(userTime1));
                writeData.AddRange(BitConverter.GetBytes(userTime2));
                writeData.AddRange(BitConverter.GetBytes(future00));
                writeData.AddRange(BitConverter.GetBytes(future01));
                writeData.AddRange(BitConverter.GetBytes(future02));
                writeData.AddRange(BitConverter.GetBytes(future03));
                writeData.AddRange(OSCommsCRC.Calculate(writeData, OSCommsCRC.Type.CRC_16_CCITT));
                return writeData;
            }
        }
        /// <summary>
        /// Only a reader: it has Set but no GetClassData, so it is never written back.
        /// </summary>
        public class Status
        {
            private static ushort size = 20;

            public UInt16 threshold { get; set; }
            public UInt16 time { get; set; }
            public UInt16 I11 { get; set; }
            public UInt16 I13 { get; set; }
            public UInt16 Ir1 { get; set; }
            public UInt16 Ir3 { get; set; }
            public byte RTRecordCycle { get; set; }
            public byte alarm { get; set; }
            public byte trip { get; set; }
            public byte channel { get; set; }
            public UInt16 timeMultiplier { get; set; }
            public UInt16 future00 { get; set; }
            internal Status Set(byte[] data, ref ushort startOffset)
            {
                var offset = startOffset;
                startOffset += size;
                return OSAProtocol.ProcessPacket<Status>(data, offset);
            }
        }
        public class FactorySetup
        {
            /// <summary>
            /// Unlike the other classes, the block length is a settable instance property, and Set
            /// advances the caller's offset by its current value.
            /// </summary>
            public UInt16 size { get; set; }
            public byte status { get; set; }
            public byte modifiedBy { get; set; }
            public ushort future00 { get; set; }
            private UInt32 m_serialNumber { get; set; }
            public uint modelId { get; set; }
            public string serialNumber { get; set; }
            public ushort pretestDate { get; set; }
            public ushort calibrationDate { get; set; }
            public byte future01 { get; set; }
            public byte future02 { get; set; }
            public byte future03 { get; set; }
            public UInt16 crc { get; set; }

            public FactorySetup()
            {
                // Set reads 12 bytes (two single bytes, a word, a 32-bit value and two words) but
                // still advances the caller's offset by this full 20.
                size = 20;
                modelId = 0x01;
            }
            internal FactorySetup Set(byte[] data, ref ushort startOffset)
            {
                var offset = startOffset;
                // Post-increment reads status at the block start and modifiedBy at the next byte.
                status = data[offset++];
                modifiedBy = data[offset++];
                future00 = BitConverter.ToUInt16(data, offset);
                offset += 2;
                // The packed 32-bit serial value stays private; only modelId and the decoded
                // string are exposed.
                m_serialNumber = BitConverter.ToUInt32(data, offset);
                offset += 4;
                pretestDate = BitConverter.ToUInt16(data, offset);
                offset += 2;
                calibrationDate = BitConverter.ToUInt16(data, offset);
                offset += 2;

                // Bits 0-3 give the model: shifting an unsigned value left 28 and back right 28
                // clears every higher bit.
                modelId = (m_serialNumber << 28) >> 28;
                // Bits 4-10 (7 bits), bits 11-16 (6 bits) and bits 17-31 (15 bits) are isolated
                // the same way.
                uint m_serialNumber_1 = (m_serialNumber >> 4) << 25 >> 25;
                uint m_serialNumber_2 = (m_serialNumber >> 11) << 26 >> 26;
                uint m_serialNumber_3 = m_serialNumber >> 17;
                // For example, 928083 = 3 + (21 << 4) + (5 << 11) + (7 << 17) gives modelId 3 and
                // parts 21, 5 and 7, formatted as "03-21050007". The formats set minimum widths
                // only, so a first part above 99 adds a digit.
                serialNumber = modelId.ToString("00") + "-" + m_serialNumber_1.ToString("00") + m_serialNumber_2.ToString("00") + m_serialNumber_3.ToString("0000");

                startOffset += size;
                // Returns this instance, unlike the classes that return ProcessPacket's result.
                return this;
            }
        }
        public class FirmwareSetup
        {
            public UInt16 size { get; private set; }
            public string header { get; set; }
            public string fwvernow { get; set; }
            public DateTime fwverdate { get; set; }
            public UInt16 swfeaturecnt { get; set; }
            public UInt16 swconflictcnt { get; set; }
            public UInt16 future00 { get; set; }
            public UInt16 future01 { get; set; }
            public UInt16 future02 { get; set; }
            public UInt16 future03 { get; set; }
            public string footer { get; set; }

            public FirmwareSetup()
            {
                // The block is a 16-byte header, a 4-byte version, 12 skipped bytes, two counters,
                // 8 bytes after them and a 12-byte footer: 16+4+12+2+2+8+12 = 56.
                size = 56;
            }
            internal FirmwareSetup Set(byte[] data, ref ushort startOffset)
            {
                // Field offsets below count from the block's start; the caller moves on by 56.
                var offset = startOffset;
                startOffset += size;
                // BitConverter.ToString renders bytes as dash-separated hex pairs, so bytes 0x01
                // 0xAB become "01-AB" rather than text.
                header = BitConverter.ToString(data, offset, 16);
                offset += 16;
                // With the dashes removed, bytes 01 02 0A 0B become "01020A0B".
                fwvernow = BitConverter.ToString(data, offset, 4).Replace("-", string.Empty);
                offset += 4;
                fwverdate = new DateTime();
                // Moves from offset 20 to 32 without reading those 12 bytes into any property.
                offset += 12;
                swfeaturecnt = BitConverter.ToUInt16(data, offset);
                offset += 2;
                swconflictcnt = BitConverter.ToUInt16(data, offset);
                // Steps over the 2-byte conflict count and 8 more bytes to land at 44, so the
                // 12-byte footer ends exactly at byte 56.
                offset += 10;
                footer = BitConverter.ToString(data, offset, 12);
                return this;
            }
        }
    }
}
