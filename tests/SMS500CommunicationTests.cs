/*
 * Checks SMS500Comms and OSAProtocol at two levels. SMS500CommsTests open a COM device on a relay
 * line and call Read, Write and Command; each returns a bool and leaves the decoded object or the
 * error text on m_taskCurrent. OSAProtocolTests feed frames, byte arrays and records straight into
 * the decoders, the CRC routine and the packet checks. They also run Transmit against a port where
 * nothing answers and against one that does not exist. The relay arguments fix the readings the
 * status checks expect, such as Ir1 of 5 and Ir3 of 40.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SMS500Communication;
using SMS500Communication.App.Measurement;
using SMS500Communication.DTO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SMS500Comms as a caller uses it, against the relay stand-in.
    /// </summary>
    public sealed class SMS500CommsTests : IDisposable
    {
        /// <summary>
        /// COM7 serves the serial tests and usb serves ReadsOverUSB.
        /// </summary>
        private readonly RelayProcess m_Relay = new RelayProcess("--ir1 5 --ir3 40 --step 1", "COM7", "usb");
        private readonly SMS500Comms m_Comms;

        public SMS500CommsTests()
        {
            m_Comms = new SMS500Comms(new OSDevice.COMDevice("0000000", m_Relay.Port("COM7")));
        }

        /// <summary>
        /// Closes the COM port, with a null check since COMport can be null, before the relay
        /// process is killed.
        /// </summary>
        public void Dispose()
        {
            ((OSDevice.COMDevice)m_Comms.m_Device).COMport?.Close();
            m_Relay.Dispose();
        }

        private T Read<T>(OSADIT.ADDRESS address, uint size)
        {
            // The task's exception text becomes the failure message. Result is cast to the type
            // the address decodes to, so a wrong T throws InvalidCastException.
            Assert.True(m_Comms.Read(address, size), m_Comms.m_taskCurrent.taskState.sExceptionMsg);
            return (T)m_Comms.m_taskCurrent.Result;
        }

        [Fact]
        public void ReadsEachObletiaTableOverACOMPort()
        {
            // Each table is read with a size of 20, except FirmwareSetup, which is read with 56.
            var settings = Read<OBLETIA.Settings>(OSADIT.ADDRESS.OBLETIA_SETTINGS_DIT_ADDRESS, 20);
            Assert.Equal(new object[] { (byte)0xAA, (ushort)30, (ushort)100, (ushort)1 }, new object[] { settings.status, settings.threshold, settings.time, settings.timeMultiplier });
            Assert.Equal(300, Read<OBLETIA.Settings_B>(OSADIT.ADDRESS.OBLETIA_SETTINGS_B_DIT_ADDRESS, 20).userThreshold2);
            var status = Read<OBLETIA.Status>(OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, 20);
            // Ir1 and Ir3 follow the relay's --ir1 5 and --ir3 40; threshold and time match
            // Settings.
            Assert.Equal(new[] { 30, 100, 5, 40, 1, 0 }, new int[] { status.threshold, status.time, status.Ir1, status.Ir3, status.alarm, status.trip });
            Assert.Equal("01-26101234", Read<OBLETIA.FactorySetup>(OSADIT.ADDRESS.OBLETIA_FACTORY_DIT_ADDRESS, 20).serialNumber);
            var firmware = Read<OBLETIA.FirmwareSetup>(OSADIT.ADDRESS.OBLETIA_FIRMWAREVER_DIT_ADDRESS, 56);
            Assert.Equal("01020005", firmware.fwvernow);
            Assert.Equal(3, firmware.swfeaturecnt);
            // The footer is kept as hyphenated hex, so the 12 ASCII bytes of END OF TABLE are
            // compared in BitConverter form.
            Assert.Equal(BitConverter.ToString(Encoding.ASCII.GetBytes("END OF TABLE")), firmware.footer);
        }

        [Fact]
        public void WritesSettingsAndReadsThemBack()
        {
            var settings = Read<OBLETIA.Settings>(OSADIT.ADDRESS.OBLETIA_SETTINGS_DIT_ADDRESS, 20);
            settings.threshold = 50;
            settings.time = 300;
            // GetClassData turns the edited object back into the bytes that are written.
            Assert.True(m_Comms.Write(OSADIT.ADDRESS.OBLETIA_SETTINGS_DIT_ADDRESS, settings.GetClassData().ToArray()));

            settings = Read<OBLETIA.Settings>(OSADIT.ADDRESS.OBLETIA_SETTINGS_DIT_ADDRESS, 20);
            Assert.Equal(new[] { 50, 300 }, new int[] { settings.threshold, settings.time });
            // Status shows the new threshold too, so the write changed the relay's working value.
            Assert.Equal(50, Read<OBLETIA.Status>(OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, 20).threshold);
        }

        [Fact]
        public void WritesSettingsBAndReadsThemBack()
        {
            var settings = Read<OBLETIA.Settings_B>(OSADIT.ADDRESS.OBLETIA_SETTINGS_B_DIT_ADDRESS, 20);
            settings.userTime1 = 250;
            Assert.True(m_Comms.Write(OSADIT.ADDRESS.OBLETIA_SETTINGS_B_DIT_ADDRESS, settings.GetClassData().ToArray()));
            settings = Read<OBLETIA.Settings_B>(OSADIT.ADDRESS.OBLETIA_SETTINGS_B_DIT_ADDRESS, 20);
            // Only userTime1 was changed; the other three keep the values read before.
            Assert.Equal(new[] { 100, 300, 250, 500 }, new int[] { settings.userThreshold1, settings.userThreshold2, settings.userTime1, settings.userTime2 });
        }

        [Fact]
        public void TripTestShowsInStatusAndResetClearsIt()
        {
            var tasks = new List<object>();
            // Each state change records its task, and each result must belong to the latest one
            // recorded.
            m_Comms.ChangedTaskState += (task, e) => tasks.Add(task);
            m_Comms.CommsResult += (task, e) => Assert.Same(tasks.Last(), task);
            Assert.True(m_Comms.Command(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_TRIP_TEST));
            Assert.Equal(1, Read<OBLETIA.Status>(OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, 20).trip);
            Assert.True(m_Comms.Command(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_TRIP_RESET));
            Assert.Equal(0, Read<OBLETIA.Status>(OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, 20).trip);
            // Two commands and two reads give four distinct task objects, so each call makes its
            // own task.
            Assert.Equal(4, tasks.Distinct().Count());
        }

        [Fact]
        public void ReadsOverUSB()
        {
            // Set before GetAllDevices, so the scan finds the relay's usb line as its one device,
            // ID 0.
            Environment.SetEnvironmentVariable("USBBULK_PORT", m_Relay.Port("usb"));
            var device = OSComms.GetAllDevices().Single();
            Assert.Equal(0, device.m_USBDevID);

            var comms = new SMS500Comms(device);
            Assert.True(comms.Read(OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, 20), comms.m_taskCurrent.taskState.sExceptionMsg);
            Assert.Equal(30, ((OBLETIA.Status)comms.m_taskCurrent.Result).threshold);

            // A unit that is not attached is not reached through the first one.
            Assert.False(new SMS500Comms(new OSDevice.USBDevice("0000000", 1)).Read(OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, 20));
        }

        [Fact]
        public void WritesAndReadsInFragments()
        {
            var data = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            Assert.True(m_Comms.Write(OSADIT.ADDRESS.OSADIT_HUB_SDCARD_FILE_WRITE_READ, data));
            Assert.Equal(data, Read<byte[]>(OSADIT.ADDRESS.OSADIT_HUB_SDCARD_FILE_WRITE_READ, 600));

            // 256 bytes go out as one fragment, and 512 come back as two.
            var config = new OSAProtocol.TRANSMIT_CONFIG { requestType = OSAProtocol.REQUEST.WRITE, DITAddress_Command = (uint)OSADIT.ADDRESS.OSADIT_HUB_SDCARD_FILE_WRITE_READ, Data = new byte[256], size = 256, SizeMax = 256 };
            new OSAProtocol().WriteFrag(m_Comms, config, true);
            // The fragment lands at the start of the file data, so the 512 bytes read back are 256
            // zeros followed by bytes 256 to 511 of the earlier write.
            Assert.Equal(new byte[256].Concat(data.Skip(256).Take(256)), Read<byte[]>(OSADIT.ADDRESS.OSADIT_HUB_SDCARD_FILE_WRITE_READ, 512));
        }

        [Fact]
        public void NegativeAcknowledgementsFailTheTask()
        {
            // The relay refuses this command and this table, so both calls return false and no
            // Result is kept.
            Assert.False(m_Comms.Command(OSACommand.COMMANDS.OSACOMMANDS_CORE_K1_SET));
            Assert.False(m_Comms.Read(OSADIT.ADDRESS.OBLETIA_HISTORY_DIT_ADDRESS, 20));
            Assert.Null(m_Comms.m_taskCurrent.Result);
        }
    }

    /// <summary>
    /// The protocol rules and decoders that the exchanges rest on.
    /// </summary>
    public class OSAProtocolTests
    {
        private static OSAProtocol.PACKET Packet(byte[] frame)
        {
            var packet = new OSAProtocol.PACKET { Header = OSAProtocol.PROTOCOL_HEADER.Set(frame) };
            packet.Data.AddRange(frame);
            return packet;
        }

        private static OSAProtocol.RESULT Transmit(string port)
        {
            // A 300 ms timeout keeps the no-answer case short.
            var comms = new SMS500Comms(new OSDevice.COMDevice("0000000", port, Timeout: 300));
            // Transmit works on the current task, which must be set beforehand; it marks that task
            // complete whatever the result.
            comms.m_taskCurrent = new SMS500Comms.SMS500Task(OSAProtocol.REQUEST.READ, (uint)OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS);
            var config = new OSAProtocol.TRANSMIT_CONFIG { requestType = OSAProtocol.REQUEST.READ, DITAddress_Command = (uint)OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, size = 20 };
            var result = new OSAProtocol().Transmit(comms, config);
            Assert.True(comms.m_taskCurrent.taskState.bComplete);
            return result;
        }

        [Fact]
        public void VerifyPacketNamesTheFirstFault()
        {
            // Answer with an empty payload yields a NAK frame, so the NAK check passes and the ACK
            // check fails on type.
            var frame = Relay.Program.Answer(new byte[0]);
            var protocol = new OSAProtocol();
            Assert.Equal(OSAProtocol.VERIFY_PACKET.PASS, protocol.VerifyPacket(Packet(frame), OSAProtocol.PACKET_TYPE.PT_NAK));
            Assert.Equal(OSAProtocol.VERIFY_PACKET.FAIL_PT, protocol.VerifyPacket(Packet(frame), OSAProtocol.PACKET_TYPE.PT_ACK));

            var bad = (byte[])frame.Clone();
            // Flipping the last byte breaks only the CRC.
            bad[frame.Length - 1] ^= 1;
            Assert.Equal(OSAProtocol.VERIFY_PACKET.FAIL_CRC, protocol.VerifyPacket(Packet(bad)));
            // With no payload, byte 36 follows the 36-byte header and holds ETX. Zeroing it
            // reports ETX while the CRC is still broken, so ETX is checked before CRC.
            bad[36] = 0;
            Assert.Equal(OSAProtocol.VERIFY_PACKET.FAIL_ETX, protocol.VerifyPacket(Packet(bad)));
            // Breaking byte 0 as well reports STX, the first of the three checks.
            bad[0] = 0;
            Assert.Equal(OSAProtocol.VERIFY_PACKET.FAIL_STX, protocol.VerifyPacket(Packet(bad)));
        }

        [Fact]
        public void ProcessPacketDecodesValuesAndFlagsInOrder()
        {
            // Offset 1 skips the leading 9, and the next eight bytes give two little-endian
            // counters, 1 and 2.
            var tx = OSAProtocol.ProcessPacket<OSComms.TXSTATUS>(new byte[] { 9, 1, 0, 0, 0, 2, 0, 0, 0 }, 1);
            Assert.Equal(new uint[] { 1, 2 }, new[] { tx.PacketCount, tx.ErrorCount });
            // Six bytes cannot hold two four-byte counters, so decoding throws ArgumentException.
            Assert.Throws<ArgumentException>(() => OSAProtocol.ProcessPacket<OSComms.TXSTATUS>(new byte[6]));

            // The booleans fill the flags in declaration order; three values set the first three,
            // and MUnderCurrent stays false.
            var flags = OSAProtocol.ProcessPacketBool<AppProtection.Motor_Trip_Status>(new[] { true, false, true });
            Assert.Equal(new[] { true, false, true, false }, new[] { flags.MUnderVoltage, flags.MOverVoltage, flags.MVoltagePhaseLoss, flags.MUnderCurrent });
        }

        [Fact]
        public void GetPayloadStripsHeaderAndTrailer()
        {
            // A 39-byte frame is all header and trailer, so its payload is empty.
            Assert.Empty(OSAProtocol.GetPayload(new byte[39]));
            var frame = Enumerable.Range(0, 42).Select(i => (byte)i).ToArray();
            // The payload starts after the first 36 bytes and stops 3 bytes before the end, so a
            // 42-byte frame of 0 to 41 gives 36, 37 and 38.
            Assert.Equal(new byte[] { 36, 37, 38 }, OSAProtocol.GetPayload(frame));
        }

        [Fact]
        public void CalculatesBothCRCs()
        {
            var data = Encoding.ASCII.GetBytes("123456789").ToList();
            // Fixed expected bytes for the nine-digit string pin down the polynomial, start value
            // and byte order of each CRC.
            Assert.Equal(new byte[] { 0xB1, 0x29 }, OSCommsCRC.Calculate(data, OSCommsCRC.Type.CRC_16_CCITT));
            Assert.Equal(new byte[] { 0x88, 0x2D, 0xFD, 0x2D }, OSCommsCRC.Calculate(data, OSCommsCRC.Type.CRC_32));
        }

        [Fact]
        public void TransmitGivesUpOnARelayThatNeverAnswers()
        {
            using (var line = new Relay.Line())
            {
                // The line exists but nothing replies, which Transmit reports as a negative
                // acknowledgement.
                Assert.Equal(OSAProtocol.RESULT.NEGATIVE_ACKNOWLEDGEMENT, Transmit(line.SlaveName));
            }
            // A port that cannot be opened fails at the send instead.
            Assert.Equal(OSAProtocol.RESULT.SEND_FAIL, Transmit(Path.Combine(Path.GetTempPath(), "no-such-port")));
        }

        [Fact]
        public void DecodesTheStatusBlocks()
        {
            var data = new byte[AppProtection.CORE_STATUS.size];
            data[0] = 0x01;                     // motor trip enabled: under voltage
            data[23] = 0x80;                    // feeder tripped: biased differential
            data[24] = 0x01;                    // IO status: K1
            data[32] = 7;                       // hardware faults: core status
            // CoreFWVersion is read as a little-endian uint at offset 130.
            BitConverter.GetBytes(0x0304u).CopyTo(data, 130);
            ushort offset = 0;
            var core = new AppProtection.CORE_STATUS().Set(data, ref offset);
            // Set advances the offset by exactly CORE_STATUS.size.
            Assert.Equal(AppProtection.CORE_STATUS.size, offset);
            Assert.True(core.AppProtectionMotorTripEnabledStatus.MUnderVoltage);
            Assert.True(core.AppProtectionFeederTripStatus.FBiasedDiff);
            Assert.True(core.AppProtectionIOStatus.K1STATUS);
            Assert.Equal(7u, core.AppProtectionHWFaults.CoreStatus);
            Assert.Equal(0x0304u, core.CoreFWVersion);

            data = new byte[DSP_STATUS.size];
            data[0] = 5;
            data[36] = 9;
            offset = 0;
            var dsp = new DSP_STATUS().Set(data, ref offset);
            // Byte 0 feeds the TX packet count and byte 36 the firmware version.
            Assert.Equal(new uint[] { 5, 9, DSP_STATUS.size }, new uint[] { dsp.CommsStatus.TxCoreStatus.PacketCount, dsp.DSPFWVersion, offset });

            offset = 4;
            // Decoding starts at offset 4, past the four leading zeros.
            var factory = new OBLETIA.FactorySetup().Set(new byte[] { 0, 0, 0, 0, 0xAA, 2, 0, 0, 0xC3, 0x28, 0x54, 0, 1, 0, 2, 0 }, ref offset);
            Assert.Equal("03-12050042", factory.serialNumber);
            Assert.Equal(new object[] { 3u, (ushort)1, (ushort)2, (ushort)24 }, new object[] { factory.modelId, factory.pretestDate, factory.calibrationDate, offset });

            offset = 4;
            var firmware = new OBLETIA.FirmwareSetup().Set(Enumerable.Range(0, 60).Select(i => (byte)i).ToArray(), ref offset);
            // Bytes 20 to 23 give fwvernow as hex, so 0x14 to 0x17 print as 14151617. swfeaturecnt
            // is the little-endian pair at 36 and 37, and the footer is bytes 48 to 59, which
            // leaves the offset at 60.
            Assert.Equal("14151617", firmware.fwvernow);
            Assert.Equal(BitConverter.ToUInt16(new byte[] { 36, 37 }, 0), firmware.swfeaturecnt);
            Assert.Equal("30-31-32-33-34-35-36-37-38-39-3A-3B", firmware.footer);
            Assert.Equal(60, offset);
        }

        [Fact]
        public void ReadsDirectoryRecords()
        {
            var record = new byte[32];
            // The 32-byte record holds the attribute at byte 0, the size at byte 16 and the name
            // from byte 20.
            record[0] = (byte)FileAttributes.Archive;
            record[16] = 200;
            Encoding.ASCII.GetBytes("LOG.TXT").CopyTo(record, 20);
            var files = new FileSystemInformation();
            files.Set(record, "\0");
            record[0] = (byte)FileAttributes.Directory;
            // The same record, now marked as a directory, is added under Root\DATA\.
            files.Set(record, "Root\\DATA\\");
            var file = files.GetFile().Single();
            // The file comes out under Root, with the size taken from byte 16.
            Assert.Equal(new object[] { "Root\\LOG.TXT", 200u }, new object[] { file.FullPath, file.Size });
            Assert.Equal("Root\\DATA\\", files.GetDirectory().Single().Path);
            // Each name-filtered overload narrows to a single entry here.
            Assert.Single(files.GetDirectory("DATA"));
            Assert.Single(files.GetFile("Root"));
        }

        [Fact]
        public void RTCStatusGivesTheDateOr2000()
        {
            var rtc = new AppProtection.RTC_Status { RTC_SS = 5, RTC_MM = 4, RTC_HH = 3, RTC_DOM = 2, RTC_MNTH = 1, RTC_YRS = 26 };
            // Years count from 2000, so 26 gives 2026.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), rtc.Get());
            rtc.RTC_MNTH = 13;
            // An impossible date such as month 13 falls back to 1 January 2000.
            Assert.Equal(new DateTime(2000, 1, 1), rtc.Get());
            rtc.RTC_MNTH = 4;
            rtc.RTC_DOM = 31;
            // April 31 is also impossible and gives the same fallback.
            Assert.Equal(new DateTime(2000, 1, 1), rtc.Get());
        }
    }
}
