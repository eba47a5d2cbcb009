/*
 * Drives the program's two windows through their controls in code, against a relay process that
 * each test starts on linked lines in a temporary folder. The checks are on lamps, messages and
 * the values the relay reports back. Each test class builds its relay first and then its window.
 * Dispose closes the window before it kills the relay. The main-window tests connect by typing a
 * port name and clicking, which also reads status; later steps read or write tables through the
 * property grid or fire commands. The firmware tests send a file and compare it with what the
 * relay saved.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObleTia;
using SMS500Communication.DTO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main window as the program makes it, its buttons pressed in code, against the relay
    /// stand-in.
    /// </summary>
    public sealed class frmObleTiaTests : IDisposable
    {
        /// <summary>
        /// The relay gets two lines, COM7 and usb, in its own folder; the arguments set the
        /// readings it reports.
        /// </summary>
        private readonly RelayProcess m_Relay = new RelayProcess("--ir1 5 --ir3 0 --step 10", "COM7", "usb");
        private readonly frmObleTia m_Form;

        public frmObleTiaTests()
        {
            // Must come before the form is built: ConnectsOverUSB finds USB0 among the port items
            // after construction and Show alone.
            Environment.SetEnvironmentVariable("USBBULK_PORT", m_Relay.Port("usb"));
            m_Form = new frmObleTia();
            // Shown so the controls have handles for the clicks and the drawing below.
            m_Form.Show();
        }

        public void Dispose()
        {
            // Window first, relay second: closing the window ends its use of the line before the
            // relay process is killed.
            m_Form.Close();
            m_Relay.Dispose();
        }

        private void Connect(string port)
        {
            // Sets the port by its text, so a full path to a relay line works as well as a listed
            // name such as USB0.
            m_Form.cboPort.Text = port;
            m_Form.btnConnect.PerformClick();
        }

        private static bool Lit(PicBoxLedLight lamp, Color colour)
        {
            // A lamp counts as lit only when it is active and has the expected colour, so an
            // active red lamp fails a green check.
            return lamp.Active && lamp.defaultColor == colour;
        }

        private object ReadTable(int index)
        {
            // The index picks the table: 0 gives Settings and 2 gives Status in these tests. The
            // decoded object is the grid's selected object, which Write later sends.
            m_Form.cboTable.SelectedIndex = index;
            m_Form.btnRead.PerformClick();
            return m_Form.pgTable.SelectedObject;
        }

        [Fact]
        public void ConnectsOverACOMPortAndReadsStatus()
        {
            Connect(m_Relay.Port("COM7"));
            Assert.True(Lit(m_Form.ledComms, Color.LightGreen), m_Form.lblMessage.Text);
            Assert.Equal("Read Status: done.", m_Form.lblMessage.Text);

            // The lamp keeps its colour when it is drawn again.
            var picture = new Bitmap(m_Form.ledComms.Width, m_Form.ledComms.Height);
            // Samples the centre pixel of a fresh rendering, which checks the drawn colour and not
            // just the property.
            m_Form.ledComms.DrawToBitmap(picture, new Rectangle(Point.Empty, picture.Size));
            Assert.Equal(Color.LightGreen.ToArgb(), picture.GetPixel(picture.Width / 2, picture.Height / 2).ToArgb());

            m_Form.btnDisconnect.PerformClick();
            Assert.False(m_Form.ledComms.Active);
        }

        [Fact]
        public void ReadsAndWritesSettings()
        {
            Connect(m_Relay.Port("COM7"));
            var settings = (OBLETIA.Settings)ReadTable(0);
            Assert.Equal(30, settings.threshold);
            // Edits the grid's object in place, so btnWrite sends the new threshold without any
            // typing in the grid.
            settings.threshold = 45;
            m_Form.btnWrite.PerformClick();
            Assert.Equal("Write Settings: done.", m_Form.lblMessage.Text);
            // Read back through Status rather than Settings, which shows that the write reached
            // the relay's working state.
            Assert.Equal(45, ((OBLETIA.Status)ReadTable(2)).threshold);
        }

        [Fact]
        public void TripTestLightsTheTripLampAndResetClearsIt()
        {
            Connect(m_Relay.Port("COM7"));
            m_Form.btnTripTest.PerformClick();
            Assert.True(Lit(m_Form.ledTrip, Color.Red));
            m_Form.btnReset.PerformClick();
            Assert.False(m_Form.ledTrip.Active);
        }

        [Fact]
        public void ThresholdTestIsAcknowledged()
        {
            Connect(m_Relay.Port("COM7"));
            m_Form.btnThresholdTest.PerformClick();
            Assert.Equal("OBLETIA_OSACOMMANDS_TRIP_THRESHOLD acknowledged", m_Form.lblCommandResult.Text);
            Assert.True(Lit(m_Form.ledTrip, Color.Red));
        }

        [Fact]
        public void RecordingMarksTheCrossedThresholdAndStopsAtTheEnd()
        {
            Connect(m_Relay.Port("COM7"));
            // The duration of 1 is checked below as at least one second between the start and stop
            // timestamps.
            m_Form.nudInterval.Value = 50;
            m_Form.nudDuration.Value = 1;
            m_Form.nudThreshold.Value = 30;
            m_Form.btnRecordStart.PerformClick();
            Assert.Equal("OBLETIA_OSACOMMANDS_START_RECORD_PRI acknowledged", m_Form.lblCommandResult.Text);

            var watch = Stopwatch.StartNew();
            // Pumps messages so the WinForms timer can tick. The timer turns itself off when
            // recording ends, and 5000 ms bounds the wait if it never does.
            while (m_Form.tmrRecording.Enabled && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
            }
            Assert.False(m_Form.tmrRecording.Enabled);
            Assert.Equal("OBLETIA_OSACOMMANDS_STOP_RECORD_PRI acknowledged", m_Form.lblCommandResult.Text);
            // RMSRecordingInfo is static, so its flag and timestamps are read straight from the
            // class rather than from the form.
            Assert.True(RMSRecordingInfo.ThresholdExceeded);
            Assert.True(Lit(m_Form.ledRecording, Color.Red));
            Assert.True(Lit(m_Form.ledAlarm, Color.Blue));
            // Each list line ends in a tab and a value in mA; here the first one is 15 mA.
            Assert.True(m_Form.lstRecording.Items.Count >= 3);
            Assert.EndsWith("\t15 mA", (string)m_Form.lstRecording.Items[0]);
            Assert.True(RMSRecordingInfo.stopTimestamp >= RMSRecordingInfo.startTimestamp.AddSeconds(1));
        }

        [Fact]
        public void ConnectsOverUSB()
        {
            Assert.Contains("USB0", m_Form.cboPort.Items.Cast<string>());
            Connect("USB0");
            Assert.True(Lit(m_Form.ledComms, Color.LightGreen), m_Form.lblMessage.Text);
        }

        [Fact]
        public void ShowsThatNothingAnswers()
        {
            // A pseudo-terminal with nothing on the other end, so the status read that follows the
            // connect gets no answer.
            using (var line = new Relay.Line())
            {
                Connect(line.SlaveName);
            }
            Assert.True(Lit(m_Form.ledComms, Color.Red));
            Assert.StartsWith("Read Status: the relay did not answer.", m_Form.lblMessage.Text);
            // The failure shows in the lamp and the message, and the window stays open.
            Assert.True(m_Form.Visible);
        }
    }

    /// <summary>
    /// The firmware window against the relay stand-in in firmware mode.
    /// </summary>
    public sealed class frmUpdateFWTests : IDisposable
    {
        /// <summary>
        /// The relay writes the received firmware into this temp file. Field initialisers run
        /// first, so its path is ready for the relay's command line.
        /// </summary>
        private readonly string m_Received = Path.GetTempFileName();
        private readonly RelayProcess m_Relay;
        private readonly frmUpdateFW m_Form = new frmUpdateFW();

        public frmUpdateFWTests()
        {
            m_Relay = new RelayProcess("--firmware " + m_Received, "fw");
            m_Form.Show();
            m_Form.cboPort.Text = m_Relay.Port("fw");
        }

        public void Dispose()
        {
            m_Form.Close();
            m_Relay.Dispose();
        }

        [Fact]
        public void SendsTheFileThatTheRelayThenHolds()
        {
            // 1000 bytes of a varying pattern, so a dropped or reordered byte shows in the
            // comparison.
            var firmware = Enumerable.Range(0, 1000).Select(i => (byte)(i * 31)).ToArray();
            m_Form.txtFile.Text = Path.GetTempFileName();
            File.WriteAllBytes(m_Form.txtFile.Text, firmware);
            m_Form.btnUpdate.PerformClick();
            // The log's last line names the byte count, the file and the port.
            Assert.EndsWith("Sent 1000 bytes of " + m_Form.txtFile.Text + " to " + m_Relay.Port("fw") + "." + Environment.NewLine, m_Form.txtLog.Text);
            Assert.Equal(100, m_Form.prgUpdate.Value);

            var watch = Stopwatch.StartNew();
            // The relay writes its file on its own, so its length is polled until it holds the
            // whole image or 3 s pass.
            while (new FileInfo(m_Received).Length < firmware.Length && watch.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
            }
            Assert.Equal(firmware, File.ReadAllBytes(m_Received));
        }

        [Fact]
        public void LogsAMissingFile()
        {
            // A name in the temp folder that no test creates.
            m_Form.txtFile.Text = Path.Combine(Path.GetTempPath(), "no-such-firmware.bin");
            m_Form.btnUpdate.PerformClick();
            Assert.Contains("no-such-firmware.bin", m_Form.txtLog.Text);
            Assert.True(m_Form.ledUpdate.Active && m_Form.ledUpdate.defaultColor == Color.Red);
        }
    }
}
