/*
 * A window that connects to a relay over a COM port or USB device, then reads and writes its
 * tables, sends its test commands and records one channel's RMS current. Every relay exchange
 * passes through Exchange, which refuses when unconnected, catches exceptions, and sets the comms
 * lamp and message line. Commands that change the relay's state are followed by ReadStatus so the
 * trip and alarm lamps follow the result. Recording is driven by tmrRecording: each tick reads
 * Status until the stop time kept in the static RMSRecordingInfo, using the channel saved when
 * recording started. Disconnect stops any recording before it drops m_Comms, because the stop
 * command still needs the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BeldeNor;
using SMS500Communication;
using SMS500Communication.DTO;

namespace ObleTia
{
    /// <summary>
    /// The main window: connects to a relay over a COM port or USB, shows its front panel, reads and
    /// writes its tables, sends its test commands and records its RMS current.
    /// </summary>
    public partial class frmObleTia : Form
    {
        #region Private Members
        /// <summary>
        /// The tables of the table box, in its order, with their sizes.
        /// </summary>
        private static readonly OSADIT.ADDRESS[] m_TableAddresses =
        {
            OSADIT.ADDRESS.OBLETIA_SETTINGS_DIT_ADDRESS,
            OSADIT.ADDRESS.OBLETIA_SETTINGS_B_DIT_ADDRESS,
            OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS,
            OSADIT.ADDRESS.OBLETIA_FACTORY_DIT_ADDRESS,
            OSADIT.ADDRESS.OBLETIA_FIRMWAREVER_DIT_ADDRESS
        };
        /// <summary>
        /// Parallel to m_TableAddresses and to the items of cboTable; btnRead_Click indexes both
        /// arrays with the combo box's SelectedIndex, so all three must keep the same order and
        /// count.
        /// </summary>
        private static readonly uint[] m_TableSizes = { 20, 20, 20, 20, 56 };
        /// <summary>
        /// Equal to the Status entry of m_TableSizes.
        /// </summary>
        private const uint STATUS_SIZE = 20;

        /// <summary>
        /// Starts as an empty list so that, if GetAllDevices throws, FillPorts still adds no USB
        /// names rather than failing on null.
        /// </summary>
        private List<OSDevice.USBDevice> m_USBDevices = new List<OSDevice.USBDevice>();
        private OSDevice.Device m_Device;
        private SMS500Comms m_Comms;
        private bool m_bPrimaryChannel;
        #endregion

        public frmObleTia()
        {
            InitializeComponent();
            // Without a selection the index would be -1, which is out of range for both table
            // arrays.
            cboTable.SelectedIndex = 0;
            FillPorts();
        }

        #region Connection
        /// <summary>
        /// Lists the COM ports and, after them, the USB devices.
        /// </summary>
        private void FillPorts()
        {
            // COM ports are listed first and USB devices after; btnConnect_Click tells them apart
            // only by matching the text against UsbName.
            cboPort.Items.AddRange(Common.GetCOMPorts().Select(p => (object)p.DisplayName).ToArray());
            try
            {
                m_USBDevices = OSComms.GetAllDevices();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
            cboPort.Items.AddRange(m_USBDevices.Select(d => (object)UsbName(d)).ToArray());
        }

        /// <summary>
        /// Used both to fill the port list and to find the selected device, so the two stay in
        /// step.
        /// </summary>
        private static string UsbName(OSDevice.USBDevice device)
        {
            return "USB" + device.m_USBDevID;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // Any earlier link is closed and any recording stopped before a new device is set up.
            Disconnect();
            OSDevice.USBDevice usbDevice = m_USBDevices.FirstOrDefault(d => UsbName(d) == cboPort.Text);
            // Text that matches no USB device name is taken as a COM port name.
            m_Device = usbDevice ?? (OSDevice.Device)new OSDevice.COMDevice("0000000", cboPort.Text);
            m_Comms = new SMS500Comms(m_Device);
            // Reading Status at once tests the new link on the comms lamp and sets the trip and
            // alarm lamps.
            ReadStatus();
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        private void frmObleTia_FormClosing(object sender, FormClosingEventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Stops a recording, closes the COM port and greys the comms lamp.
        /// </summary>
        private void Disconnect()
        {
            // This must run before m_Comms is cleared, since StopRecording sends its stop command
            // through it.
            if (tmrRecording.Enabled)
            {
                StopRecording();
            }
            // Only a COM device has a port to close; a USB device is just dropped.
            OSDevice.COMDevice comDevice = m_Device as OSDevice.COMDevice;
            if (comDevice != null && comDevice.COMport != null)
            {
                comDevice.COMport.Close();
            }
            m_Device = null;
            m_Comms = null;
            ledComms.SetColourDarkGrey();
        }
        #endregion

        #region Relay exchanges
        /// <summary>
        /// Runs one exchange with the relay; the comms lamp shows whether the relay answered, and
        /// what it said or threw is shown as a message.
        /// </summary>
        private bool Exchange(Func<bool> exchange, string description)
        {
            // This check lets every caller run while unconnected; they get false and a message
            // instead of a null reference.
            if (m_Comms == null)
            {
                ShowMessage("Not connected.");
                return false;
            }
            try
            {
                bool bSuccess = exchange();
                // The task state explains a false result: its exception message when one was
                // flagged, otherwise its last message.
                SMS500Comms.SMS500Task.TaskState state = m_Comms.m_taskCurrent.taskState;
                if (bSuccess)
                {
                    ledComms.SetColourGreen();
                    ShowMessage(description + ": done.");
                }
                else
                {
                    ledComms.SetColourRed();
                    ShowMessage(description + ": the relay did not answer. " + (state.bException ? state.sExceptionMsg : state.sLastMsg));
                }
                return bSuccess;
            }
            catch (Exception ex)
            {
                ledComms.SetColourRed();
                ShowMessage(description + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads Status and shows the trip and alarm on the front panel; returns it, or null.
        /// </summary>
        private OBLETIA.Status ReadStatus()
        {
            if (!Exchange(() => m_Comms.Read(OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS, STATUS_SIZE), "Read Status"))
            {
                return null;
            }
            // After a successful read of the Status address the task result is cast to Status.
            OBLETIA.Status status = (OBLETIA.Status)m_Comms.m_taskCurrent.Result;
            if (status.trip != 0)
            {
                ledTrip.SetColourRed();
            }
            else
            {
                ledTrip.SetColourDarkGrey();
            }
            if (status.alarm != 0)
            {
                ledAlarm.SetColourBlue();
            }
            else
            {
                ledAlarm.SetColourDarkGrey();
            }
            return status;
        }

        private bool SendCommand(OSACommand.COMMANDS command)
        {
            bool bAcknowledged = Exchange(() => m_Comms.Command(command), command.ToString());
            // The command result label is left as it was when unconnected, since Exchange has
            // already reported that.
            if (m_Comms != null)
            {
                lblCommandResult.Text = command + (bAcknowledged ? " acknowledged" : " not acknowledged");
            }
            return bAcknowledged;
        }

        private void ShowMessage(string message)
        {
            lblMessage.Text = message;
        }
        #endregion

        #region Front panel and commands
        private void btnTripTest_Click(object sender, EventArgs e)
        {
            // Each test and the reset is followed by a Status read so the front-panel lamps show
            // its effect; the RT current commands are not.
            SendCommand(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_TRIP_TEST);
            ReadStatus();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            SendCommand(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_TRIP_RESET);
            ReadStatus();
        }

        private void btnThresholdTest_Click(object sender, EventArgs e)
        {
            SendCommand(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_TRIP_THRESHOLD);
            ReadStatus();
        }

        private void btnTripTimeTest_Click(object sender, EventArgs e)
        {
            SendCommand(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_TRIP_TIME);
            ReadStatus();
        }

        private void btnRTStart_Click(object sender, EventArgs e)
        {
            SendCommand(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_START_RT_CURRENT);
        }

        private void btnRTStop_Click(object sender, EventArgs e)
        {
            SendCommand(OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_STOP_RT_CURRENT);
        }
        #endregion

        #region Tables
        private void btnRead_Click(object sender, EventArgs e)
        {
            int index = cboTable.SelectedIndex;
            // The read result goes straight into the property grid, and its type later decides
            // what btnWrite_Click may send.
            if (Exchange(() => m_Comms.Read(m_TableAddresses[index], m_TableSizes[index]), "Read " + cboTable.Text))
            {
                pgTable.SelectedObject = m_Comms.m_taskCurrent.Result;
            }
        }

        /// <summary>
        /// Sends the edited Settings or Settings B to its address.
        /// </summary>
        private void btnWrite_Click(object sender, EventArgs e)
        {
            // The type of the object in the grid picks the address; after reading Status, factory
            // setup or firmware, writing is refused with a message.
            OBLETIA.Settings settings = pgTable.SelectedObject as OBLETIA.Settings;
            OBLETIA.Settings_B settingsB = pgTable.SelectedObject as OBLETIA.Settings_B;
            if (settings != null)
            {
                Exchange(() => m_Comms.Write(OSADIT.ADDRESS.OBLETIA_SETTINGS_DIT_ADDRESS, settings.GetClassData().ToArray()), "Write Settings");
            }
            else if (settingsB != null)
            {
                Exchange(() => m_Comms.Write(OSADIT.ADDRESS.OBLETIA_SETTINGS_B_DIT_ADDRESS, settingsB.GetClassData().ToArray()), "Write Settings B");
            }
            else
            {
                ShowMessage("Read Settings or Settings B before writing.");
            }
        }
        #endregion

        #region RMS recording
        private void btnRecordStart_Click(object sender, EventArgs e)
        {
            RMSRecordingInfo.Interval = (int)nudInterval.Value;
            RMSRecordingInfo.Duration = (int)nudDuration.Value;
            RMSRecordingInfo.Threshold = (int)nudThreshold.Value;
            RMSRecordingInfo.ThresholdExceeded = false;
            RMSRecordingInfo.startTimestamp = DateTime.Now;
            // The stop time is the start plus Duration seconds; the default 60 gives a one-minute
            // recording.
            RMSRecordingInfo.stopTimestamp = RMSRecordingInfo.startTimestamp.AddSeconds(RMSRecordingInfo.Duration);
            // The channel is saved so that ticks and the stop command keep using the one chosen at
            // start even if the radio buttons change.
            m_bPrimaryChannel = rbPrimary.Checked;
            // If the relay does not acknowledge the start command, the list, lamp and timer are
            // left untouched.
            if (!SendCommand(m_bPrimaryChannel ? OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_START_RECORD_PRI : OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_START_RECORD_SEC))
            {
                return;
            }
            lstRecording.Items.Clear();
            ledRecording.SetColourGreen();
            ledRecording.StartBlink();
            // Interval is in milliseconds; with the default 1000 and 60 s duration, Status is read
            // about once a second for roughly 60 rows.
            tmrRecording.Interval = RMSRecordingInfo.Interval;
            tmrRecording.Start();
        }

        private void btnRecordStop_Click(object sender, EventArgs e)
        {
            if (tmrRecording.Enabled)
            {
                StopRecording();
            }
        }

        /// <summary>
        /// Lists the time and the channel's RMS current of each Status read until the stop time.
        /// </summary>
        private void tmrRecording_Tick(object sender, EventArgs e)
        {
            // The stop time is checked before reading, so the first tick at or after it ends the
            // recording without adding a row.
            if (DateTime.Now >= RMSRecordingInfo.stopTimestamp)
            {
                StopRecording();
                return;
            }
            OBLETIA.Status status = ReadStatus();
            // A failed read adds no row but keeps the timer running.
            if (status == null)
            {
                return;
            }
            // Primary takes Ir1 and secondary Ir3.
            int current = m_bPrimaryChannel ? status.Ir1 : status.Ir3;
            lstRecording.Items.Add(string.Format("{0:HH:mm:ss.fff}\t{1} mA", DateTime.Now, current));
            // The flag makes only the first crossing turn the lamp red; it stays red until the
            // next start sets it green.
            if (current >= RMSRecordingInfo.Threshold && !RMSRecordingInfo.ThresholdExceeded)
            {
                RMSRecordingInfo.ThresholdExceeded = true;
                ledRecording.SetColourRed();
            }
        }

        private void StopRecording()
        {
            tmrRecording.Stop();
            SendCommand(m_bPrimaryChannel ? OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_STOP_RECORD_PRI : OSACommand.COMMANDS.OBLETIA_OSACOMMANDS_STOP_RECORD_SEC);
            // Overwrites the planned end with the actual stop time.
            RMSRecordingInfo.stopTimestamp = DateTime.Now;
            ledRecording.StopBlink();
        }
        #endregion
    }
}
