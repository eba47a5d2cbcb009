namespace SMS500Communication
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// Moves OSA frames over a COM port for OSComms.
    /// </summary>
    internal class SerialComms
    {
        /// <summary>
        /// Opens the named port with the given line settings and timeouts in milliseconds.
        /// </summary>
        internal SerialPort OpenPort(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, int readTimeout, int writeTimeout)
        {
            SerialPort port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            port.ReadTimeout = readTimeout;
            port.WriteTimeout = writeTimeout;
            port.Open();
            return port;
        }

        /// <summary>
        /// Writes data and reads the reply frame: first headerLength bytes, whose sync byte 2 and
        /// 16-bit length at bytes 2 and 3 give the frame length (length + 2), then the rest. Returns
        /// what arrived within timeout ms, an empty array when nothing did.
        /// </summary>
        internal byte[] WriteRead(SerialPort port, byte[] data, int timeout, int headerLength)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);

            port.DiscardInBuffer();
            port.Write(data, 0, data.Length);

            byte[] reply = new byte[headerLength];
            int nCount = Read(port, reply, 0, headerLength, deadline);
            if (nCount == headerLength && reply[0] == OSAProtocol.STX)
            {
                int nLength = BitConverter.ToUInt16(reply, 2) + 2;
                if (nLength > headerLength)
                {
                    Array.Resize(ref reply, nLength);
                    nCount += Read(port, reply, headerLength, nLength - headerLength, deadline);
                }
            }
            Array.Resize(ref reply, nCount);
            return reply;
        }

        /// <summary>
        /// Writes data; returns true when it went out within timeout ms.
        /// </summary>
        internal bool Write(SerialPort port, byte[] data, int timeout, int headerLength)
        {
            try
            {
                port.WriteTimeout = timeout;
                port.Write(data, 0, data.Length);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        internal void ClosePort(SerialPort port)
        {
            if (port != null && port.IsOpen)
            {
                port.Close();
            }
        }

        /// <summary>
        /// Reads into buffer from offset until count bytes have come or the deadline has passed;
        /// returns the bytes read.
        /// </summary>
        private int Read(SerialPort port, byte[] buffer, int offset, int count, DateTime deadline)
        {
            int nRead = 0;
            while (nRead < count)
            {
                int nLeft = (int)(deadline - DateTime.Now).TotalMilliseconds;
                if (nLeft <= 0)
                {
                    break;
                }
                port.ReadTimeout = nLeft;
                try
                {
                    nRead += port.Read(buffer, offset + nRead, count - nRead);
                }
                catch (TimeoutException)
                {
                    break;
                }
            }
            return nRead;
        }
    }
}
