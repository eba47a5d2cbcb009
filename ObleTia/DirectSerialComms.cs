/*
 * Wraps a serial port that opens as soon as the object is constructed, passes incoming bytes to
 * ReportData subscribers, and writes outgoing packets. Nothing is received until
 * RegisterDataReceived attaches the handler. Each DataReceived event reads the bytes buffered at
 * that moment and raises ReportData with them. CloseCommunication closes the port and sets the
 * field to null, so SendData must not be called after it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
namespace ObleTia
{
    class DirectSerialComms
    {
        public SerialPort serialPort;
        /// <summary>
        /// The integer parity and stopBits are cast straight to the Parity and StopBits enums, so
        /// the defaults 0 and 1 mean Parity.None and StopBits.One; an open failure propagates to
        /// the caller.
        /// </summary>
        public DirectSerialComms(string portName, int baud = 19200, int databits = 8, int parity = 0, int stopBits = 1)
        {
            serialPort = new SerialPort();
            serialPort.PortName = portName;
            serialPort.BaudRate = baud;
            serialPort.DataBits = databits;
            serialPort.Parity = (Parity)parity;
            serialPort.StopBits = (StopBits)stopBits;
            try {
                serialPort.Open();
            } catch (Exception ex) {
                throw ex;
            }
        }
        public void RegisterDataReceived()
        {
            serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
        }
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The bytes come from the wire; the text is decoded from them.
            var data = new byte[serialPort.BytesToRead];
            serialPort.Read(data, 0, data.Length);
            // ASCII decoding turns any byte above 127 into '?', so the raw bytes are passed along
            // too.
            var stringdata = Encoding.ASCII.GetString(data);
            SetData(stringdata, data.ToList());
        }
        void SetData(string stringData, List<byte> byteData) {
            ReportDataEventArgs args = new ReportDataEventArgs();
            args.stringData = stringData;
            args.byteData = byteData;
            this.OnDataChanged(args);
        }
        public void CloseCommunication()
        {
            try {
                Thread.Sleep(200);
                if(serialPort != null)
                    if (serialPort.IsOpen) {
                        serialPort.DtrEnable = false;
                        serialPort.RtsEnable = false;
                        serialPort.DiscardInBuffer();
                        serialPort.DiscardOutBuffer();
                        serialPort.Close();
                    }
                serialPort = null;
            } catch {
                serialPort = null;
            }
        }
        protected virtual void OnDataChanged(ReportDataEventArgs e)
        {
            // With no subscribers, received data is simply dropped.
            ReportData?.Invoke(this, e);
        }
        public event EventHandler<ReportDataEventArgs> ReportData;
        internal void SendData(List<byte> packet)
        {
            serialPort.Write(packet.ToArray(), 0, packet.Count);
        }
    }
    public class ReportDataEventArgs : EventArgs
    {
        public string stringData { get; set; }
        public List<byte> byteData { get; set; }
    }
}
