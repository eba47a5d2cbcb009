using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BeldeNor;

namespace ObleTia
{
    /// <summary>
    /// The firmware window: sends a firmware file to the relay over a plain serial link and logs
    /// what the relay reports.
    /// </summary>
    public partial class frmUpdateFW : Form
    {
        #region Private Members
        /// <summary>
        /// The firmware goes out in pieces of this many bytes.
        /// </summary>
        private const int PIECE_SIZE = 256;

        private DirectSerialComms m_Comms;
        #endregion

        public frmUpdateFW()
        {
            InitializeComponent();
            cboPort.Items.AddRange(Common.GetCOMPorts().Select(p => (object)p.DisplayName).ToArray());
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtFile.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Opens the link on the port once and sends the file in pieces, moving the progress bar.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                byte[] firmware = File.ReadAllBytes(txtFile.Text);
                if (m_Comms == null || m_Comms.serialPort == null || m_Comms.serialPort.PortName != cboPort.Text)
                {
                    CloseLink();
                    m_Comms = new DirectSerialComms(cboPort.Text);
                    m_Comms.RegisterDataReceived();
                    m_Comms.ReportData += Comms_ReportData;
                }
                prgUpdate.Value = 0;
                for (int offset = 0; offset < firmware.Length; offset += PIECE_SIZE)
                {
                    m_Comms.SendData(firmware.Skip(offset).Take(PIECE_SIZE).ToList());
                    prgUpdate.Value = Math.Min(offset + PIECE_SIZE, firmware.Length) * 100 / firmware.Length;
                }
                Log(string.Format("Sent {0} bytes of {1} to {2}.", firmware.Length, txtFile.Text, cboPort.Text));
                ledUpdate.SetColourGreen();
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                ledUpdate.SetColourRed();
            }
        }

        /// <summary>
        /// Reports come on the serial port's thread.
        /// </summary>
        private void Comms_ReportData(object sender, ReportDataEventArgs e)
        {
            txtLog.InvokeIfRequired(log => log.AppendText(e.stringData));
        }

        private void Log(string text)
        {
            txtLog.AppendText(text + Environment.NewLine);
        }

        private void CloseLink()
        {
            if (m_Comms != null)
            {
                m_Comms.CloseCommunication();
                m_Comms = null;
            }
        }

        private void frmUpdateFW_FormClosed(object sender, FormClosedEventArgs e)
        {
            CloseLink();
        }
    }
}
