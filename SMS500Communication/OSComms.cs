namespace SMS500Communication
{
    using BeldeNor;
    using Renrozo;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// OSVisualiser Comms Module
    /// </summary>
    public class OSComms
    {
        /// <summary>
        /// Communication Thread Worker Class. Intended to be used as a container for status information on the communication thread, passed back to the UI thread
        /// </summary>
        public class WorkerState
        {
            public int nProgress;
            public string sLastMsg;
            public byte[] byteData;
            public string sExceptionMsg;
            public bool bException;

            /// <summary>
            /// Constructor for initialising some of the varaibles.
            /// </summary>
            public WorkerState()
            {
                // Initialise progress to zero (if not set).
                nProgress = 0;

                // Initialise exceptions. 
                bException = false;
                // Starting with an empty array and "None" means readers need no null check on
                // either field. sLastMsg stays null until it is set.
                byteData = new byte[0];
                sExceptionMsg = "None";
            }
        }

        /// <summary>
        /// Communication Type Enumerator for defining the physical connection between this application and the rest of the system.
        /// </summary>
        private enum CommunicationType : int
        {
            UNASSIGNED, USB, COM, ETH
        }

        private CommunicationType m_commType;
        private Renrozo.UsbBulkDevice m_USBDev;
        private int m_USBDevID;
        private OSDevice.COMDevice m_COMDev;
        private WorkerState m_State = new WorkerState();
        /// <summary>
        /// Registered with the Renrozo driver before any count or id scan, so that units with this
        /// vendor and product ID are found.
        /// </summary>
        private static int VendorID = 0x00002AA3;
        private static int ProductID = 0x00000001;
        /// <summary>
        /// This list is static, so every OSComms instance shares it.
        /// </summary>
        private static List<OSDevice.USBDevice> m_USBDevices = new List<OSDevice.USBDevice>();

        public class COMMS_STATUS
        {
            /// <summary>
            /// Four 8-byte blocks, 32 bytes in all.
            /// </summary>
            public static ushort size = (ushort)(TXSTATUS.size * 2 + RXSTATUS.size * 2);
            public TXSTATUS TxCoreStatus { get; set; }
            public RXSTATUS RxCoreStatus { get; set; }
            public TXSTATUS TxHubStatus  { get; set; }
            public RXSTATUS RxHubStatus  { get; set; }
            /// <summary>
            /// Reads core TX, core RX, hub TX and hub RX at startOffset +0, +8, +16 and +24,
            /// leaving startOffset 32 bytes further on. The order must match the packet layout.
            /// </summary>
            internal COMMS_STATUS Set(byte[] data, ref ushort startOffset)
            {
                TxCoreStatus = new TXSTATUS().Set(data, ref startOffset);
                RxCoreStatus = new RXSTATUS().Set(data, ref startOffset);
                TxHubStatus  = new TXSTATUS().Set(data, ref startOffset);
                RxHubStatus  = new RXSTATUS().Set(data, ref startOffset);

                return this;
            }
        }

        public class TXSTATUS
        {
            /// <summary>
            /// Two 4-byte uint counters.
            /// </summary>
            public static ushort size = 8;
            public uint PacketCount { get; set; }
            public uint ErrorCount { get; set; }
            /// <summary>
            /// Moves startOffset past this block before parsing so blocks can be chained. The
            /// object returned comes from ProcessPacket, not this instance.
            /// </summary>
            internal TXSTATUS Set(byte[] data, ref ushort startOffset)
            {
                ushort Offset = startOffset;
                startOffset = (ushort)(startOffset + TXSTATUS.size);
                return OSAProtocol.ProcessPacket<TXSTATUS>(data, Offset);
            }
        }

        public class RXSTATUS
        {
            public static ushort size = 8;
            public uint PacketCount { get; set; }
            public uint ErrorCount { get; set; }
            internal RXSTATUS Set(byte[] data, ref ushort startOffset)
            {
                ushort Offset = startOffset;
                startOffset = (ushort)(startOffset + RXSTATUS.size);
                return OSAProtocol.ProcessPacket<RXSTATUS>(data, Offset);

            }
        }

        public class AppProtection_Comms_Status
        {
            /// <summary>
            /// 48 bytes: hub, DSP and pilot tag, each a TX block followed by an RX block.
            /// </summary>
            public static ushort size = (ushort)(TXSTATUS.size * 3 + RXSTATUS.size * 3);
            public TXSTATUS OSCommsTxHubStatus { get; set; }
            public RXSTATUS OSCommsRxHubStatus { get; set; }

            public TXSTATUS OSCommsTxDSPStatus { get; set; }
            public RXSTATUS OSCommsRxDSPStatus { get; set; }
            public TXSTATUS OSCommsTxPTStatus { get; set; }
            public RXSTATUS OSCommsRxPTStatus { get; set; }

            internal AppProtection_Comms_Status Set(byte[] data, ref ushort startOffset)
            {
                OSCommsTxHubStatus = new TXSTATUS().Set(data, ref startOffset);
                OSCommsRxHubStatus = new RXSTATUS().Set(data, ref startOffset);
                OSCommsTxDSPStatus = new TXSTATUS().Set(data, ref startOffset);
                OSCommsRxDSPStatus = new RXSTATUS().Set(data, ref startOffset);
                OSCommsTxPTStatus = new TXSTATUS().Set(data, ref startOffset);
                OSCommsRxPTStatus = new RXSTATUS().Set(data, ref startOffset);

                return this;
            }

        }

        /// <summary>
        /// A USB device gets a new, unopened UsbBulkDevice; the first WriteRead opens the given
        /// device's id, or id 0 when it has none. A COM device is kept by reference, so its port
        /// and SerialComms are shared with the caller. Any other type leaves m_commType UNASSIGNED,
        /// so WriteRead returns an empty array and Write returns false.
        /// </summary>
        internal OSComms(OSDevice.Device device)
        {
            if (device.GetType() == typeof(OSDevice.USBDevice))
            {
                m_commType = CommunicationType.USB;
                m_USBDev = new UsbBulkDevice();
                m_USBDevID = ((OSDevice.USBDevice)device).m_USBDevID ?? 0;
            }
            if (device.GetType() == typeof(OSDevice.COMDevice))
            {
                m_commType = CommunicationType.COM;
                m_COMDev = (OSDevice.COMDevice)device;
            }
        }

        internal void Init()
        {

        }

        /// <summary>
        /// Get a list of USB serial devices attached to the system.
        /// </summary>
        /// <returns>List of USB serial port devices</returns>
        public static List<OSDevice.USBDevice> GetAllDevices()
        {
            List<OSDevice.USBDevice> devices = new List<OSDevice.USBDevice>();

            UsbBulkDevice.AddAllowedDeviceItem(VendorID, ProductID);

            int ndevs = UsbBulkDevice.DeviceCount;

            if (ndevs > 0)
            {
                // The scan stops once as many ids have been found as DeviceCount reports, or after
                // ids 0 to 255. The found id is stored in m_USBDevID, while the base ID stays 0.
                int foundSmartRelays = 0;

                //
                // Scan the first 256 device ids until all attached smart relay devices are found
                //

                for (int i = 0; foundSmartRelays < ndevs && i < UsbBulkDevice.MaxNumDevices; ++i)
                {
                    if (UsbBulkDevice.IsDeviceIdPresent(i))
                    {
                        foundSmartRelays++;
                        devices.Add(new OSDevice.USBDevice("0000000", i));
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// Impliments the communication protocol Write/Read cycle. Unthreaded implimentation.
        /// </summary>
        /// <param name="data">The byte array to be sent</param>
        /// <returns>Byte array to be returned.</returns>
        internal byte[] WriteRead(byte[] data)
        {
            try
            {
                // Runs with no progress reporting.
                return WriteRead(data, false, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        internal bool Write(byte[] data)
        {
            try
            {
                return Write(data, false, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        private byte[] WriteRead(byte[] DataTx, bool disconnectClean = true, BackgroundWorker bgw = null)
        {

            try
            {
                switch (m_commType)
                {
                    case CommunicationType.USB:
                        return WriteRead_USB(ref DataTx, bgw);
                    case CommunicationType.COM:
                        return WriteRead_COM(ref DataTx, bgw);
                    default:
                        return new byte[0];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool Write(byte[] DataTx, bool disconnectClean = true, BackgroundWorker bgw = null)
        {

            try
            {
                switch (m_commType)
                {
                    case CommunicationType.USB:
                        return Write_USB(ref DataTx, bgw);
                    case CommunicationType.COM:
                        return Write_COM(ref DataTx, bgw);
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reply frame: byte 0 is the sync byte 2 and bytes 2 and 3 hold a 16-bit length, and the
        /// whole frame is that length plus 2. For example, {0x02, x, 0x0A, 0x00} gives 12 bytes on
        /// a little-endian host.
        /// </summary>
        private byte[] WriteRead_USB(ref byte[] DataTx, BackgroundWorker bgw)
        {
            byte[] returnData    = new byte[0];
            int    nCount        = 0;
            int    retries       = 5;                     // Number of retries to attempt to get the full payload if not got immediately
            int    nLength       = 0;


            if (m_USBDev != null)
            {
                // If the device is closed, this call only releases the old handle and opens the
                // device's id with the default timeouts. DataTx is not sent and an empty array is
                // returned, so the caller must call again.
                if (!m_USBDev.IsOpened)
                {
                    if (bgw != null) bgw.ReportProgress(0, new SMS500Comms.SMS500Task.TaskState { sLastMsg = "Opening USB port." });

                    USBDeviceFree();
                    //
                    // First add our Smart Relay and DaB device, if not already
                    //
                    UsbBulkDevice.AddAllowedDeviceItem(VendorID, ProductID);

                    if (UsbBulkDevice.IsDeviceIdPresent(m_USBDevID))
                    {
                        m_USBDev = new UsbBulkDevice(m_USBDevID);
                        m_USBDev.WriteTimeout = OSAProtocol.DEFAULT_TIMEOUT;
                        m_USBDev.ReadTimeout  = OSAProtocol.DEFAULT_TIMEOUT;
                    }
                }
                else
                {
                    try
                    {
                        if (Write_USB(ref DataTx, bgw)) // Use the post command only method to send the data.
                        {
                            // The first read asks for the 4-byte header only.
                            returnData = new byte[4];
                            nCount = m_USBDev.ReadTimed(returnData, returnData.Length, m_USBDev.ReadTimeout); // Attempt to read all of the data first.

                            if (nCount > 0)
                            {
                                if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState{ sLastMsg="Initial data received, reading all data."});
 
                                //
                                // Check to see if we have received all the data asked for in the first read (returnData.Length). Normally this is the remaining payload length in the OSA Packet.
                                // If this is different (less than) then we will attempt to get the rest by reading several times!
                                //
                                if (nCount != returnData.Length)
                                {
                                    // Makes up to 5 more reads of at most 300 bytes until the
                                    // header is complete. The buffer grows only when the total
                                    // passes 4, and any extra room is trimmed by the final resize
                                    // to nCount.
                                    while(nCount < 4 && retries-- > 0) // Keep trying un til we have a count greater than or equal to an expected returnedData length.
                                    {
                                        byte[] tempBuffer  = new byte[300];
                                        int    tempNcount  = m_USBDev.ReadTimed(tempBuffer, tempBuffer.Length, m_USBDev.ReadTimeout); // Attempt to read some data.

                                        if (tempNcount > 0)
                                        {
                                            if ((nCount + tempNcount) > 4)
                                            {
                                                Array.Resize(ref returnData, returnData.Length + tempNcount);
                                            }

                                            Array.Copy(tempBuffer, 0, returnData, nCount, tempNcount);

                                            nCount += tempNcount;
                                        }
                                    }
                                }

                                //At the moment we will only check that the first byte is the sync byte.
                                if (returnData[0] == OSAProtocol.STX)
                                {
                                    nLength = BitConverter.ToInt16(returnData, 2) + 2;
                                }
                                else
                                {
                                    // A bad sync byte discards pending input, so the next exchange
                                    // does not start partway through a frame.
                                    m_USBDev.FlushRx();
                                    return new byte[0];
                                }
                                // The body gets its own budget of 5 reads.
                                retries = 5;
                                if (nCount != nLength) // Check to see if there are still remaining bytes.
                                {
                                    // If these retries run out, the returned array is shorter than
                                    // nLength, so callers must check the length.
                                    while (nCount < nLength && retries-- > 0)
                                    {
                                        // Each read asks for the whole body size, even when part
                                        // of the body has already arrived.
                                        byte[] tempBuffer = new byte[nLength - 4];
                                        int tempNcount = m_USBDev.Read(tempBuffer, tempBuffer.Length); // Attempt to read the remaining amount of data.
                                        if (tempNcount > 0)
                                        {
                                            Array.Resize(ref returnData, returnData.Length + tempNcount);
                                        }

                                        Array.Copy(tempBuffer, 0, returnData, nCount, tempNcount);

                                        nCount += tempNcount;
                                    }
                                }
                                // Trims to the bytes actually received, which can be more or fewer
                                // than nLength.
                                Array.Resize(ref returnData, nCount);
                            }
                            else
                            {
                                // With no reply, an empty array is returned.
                                returnData = new byte[0];
                                if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "USBBULK_ReadWrite Function failed. Could not get return packet length!" });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are recorded in m_State and thrown on to the caller, as on the
                        // COM path.
                        m_State.bException = true;
                        m_State.sExceptionMsg = ex.Message;
                        throw;
                    }
                }
            }
            else
            {
                m_State.bException = true;
                m_State.sExceptionMsg = "USB Relay not found";
            }

            return returnData;
        }

        /// <summary>
        /// Returns true only when every byte of DataTx was written. A closed or missing device, or
        /// a write exception recorded in m_State, gives false.
        /// </summary>
        private bool Write_USB(ref byte[] DataTx, BackgroundWorker bgw)
        {
            int nBytesWritten = 0;

            if (m_USBDev != null)
            {
                if (!m_USBDev.IsOpened)
                {
                    if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "USB is not open" });
                }
                else
                {
                    try
                    {
                        // Place into buffer and and write the command.
                        nBytesWritten = m_USBDev.Write(DataTx, DataTx.Length);
                    }
                    catch (Exception ex)
                    {
                        m_State.bException = true;
                        m_State.sExceptionMsg = ex.Message;
                    }
                }
            }
            else
            {
                m_State.bException = true;
                m_State.sExceptionMsg = "USB Relay Not Found";
            }
            return (nBytesWritten == DataTx.Length);
        }

        /// <summary>
        /// Cancels any pending read and resets the pipe before Close and Dispose. Exceptions are
        /// logged and swallowed, so a failed release never blocks a reopen. The device is then
        /// removed from m_USBDevices.
        /// </summary>
        private void USBDeviceFree()
        {
            if (m_USBDev != null)
            {
                try
                {
                    if (m_USBDev.IsOpened)
                    {
                        m_USBDev.CancelRead();
                        m_USBDev.ResetPipe();
                        m_USBDev.Close();
                        if (m_USBDev != null)
                        {
                            m_USBDev.Dispose();
                        }
                    }
                }
                catch (AccessViolationException ex)
                {
                    var mb = MethodBase.GetCurrentMethod();
                    Common.WriteLogFile(string.Format("Exception in {0}.{1} with message: {2} ", mb.ReflectedType.Name, mb.Name, ex.Message));
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    var mb = MethodBase.GetCurrentMethod();
                    Common.WriteLogFile(string.Format("Exception in {0}.{1} with message: {2} ", mb.ReflectedType.Name, mb.Name, ex.Message));
                }
                catch (RenrozoException ex)
                {
                    var mb = MethodBase.GetCurrentMethod();
                    Common.WriteLogFile(string.Format("Exception in {0}.{1} with message: {2} ", mb.ReflectedType.Name, mb.Name, ex.Message));
                }
                catch (Exception ex)
                {
                    var mb = MethodBase.GetCurrentMethod();
                    Common.WriteLogFile(string.Format("Exception in {0}.{1} with message: {2} ", mb.ReflectedType.Name, mb.Name, ex.Message));
                }


                m_USBDevices.RemoveAll(p => (p.ID == m_USBDev.deviceId)); //Remove the device from the list to by scanned etc...
            }
            else
            {
                m_USBDevices.RemoveAll(p => (p.ID == m_USBDev.deviceId)); //Remove the device from the list to by scanned etc...

            }
        }

        /// <summary>
        /// Opens the port on demand, creating SerialComms if needed. After the exchange the port is
        /// closed only when m_RemoteConnection is false. COMDevice sets it true, so a COM port
        /// normally stays open between calls.
        /// </summary>
        private byte[] WriteRead_COM(ref byte[] DataTx, BackgroundWorker bgw)
        {
            byte[] ReturnedData = new byte[0];

            try
            {
                if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "Initiate communication" });

                if (m_COMDev.COMport == null || !m_COMDev.COMport.IsOpen)
                {
                    Common.WriteLogFile("Opening COM port!");
                    if (m_COMDev.COMcomms == null)
                    {
                        m_COMDev.COMcomms = new SerialComms();
                    }
                    if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "Opening port..." });
                    m_COMDev.COMport = m_COMDev.COMcomms.OpenPort(
                        m_COMDev.m_PortName,
                        m_COMDev.m_BaudRate,
                        m_COMDev.m_DataBits,
                        m_COMDev.m_Parity,
                        m_COMDev.m_StopBits,
                        300,
                        300);
                }

                if (m_COMDev.COMport.IsOpen)
                {
                    if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "Port opened, sending data." });

                    ReturnedData = m_COMDev.COMcomms.WriteRead(m_COMDev.COMport, DataTx, m_COMDev.m_Timeout, 4);
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                if (!m_COMDev.m_RemoteConnection)
                {
                    Common.WriteLogFile("Closing COM port!");
                    m_COMDev.COMcomms.ClosePort(m_COMDev.COMport);
                }
            }

            return ReturnedData;
        }

        /// <summary>
        /// Opens the port the same way as WriteRead_COM but closes it after every write, whatever
        /// m_RemoteConnection says. Returns true only when SerialComms.Write reports success, and
        /// exceptions are rethrown.
        /// </summary>
        private bool Write_COM(ref byte[] DataTx, BackgroundWorker bgw)
        {
            bool bStatus = false;

            try
            {
                if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "Initiate communication" });
                if (m_COMDev.COMport == null || !m_COMDev.COMport.IsOpen)
                {
                    if (m_COMDev.COMcomms == null)
                    {
                        m_COMDev.COMcomms = new SerialComms();
                    }

                    if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "Opening port..." });
                    m_COMDev.COMport = m_COMDev.COMcomms.OpenPort(
                        m_COMDev.m_PortName,
                        m_COMDev.m_BaudRate,
                        m_COMDev.m_DataBits,
                        m_COMDev.m_Parity,
                        m_COMDev.m_StopBits,
                        300,
                        300);
                }

                if (m_COMDev.COMport.IsOpen)
                {
                    if (bgw != null) bgw.ReportProgress(0, new OSComms.WorkerState { sLastMsg = "Port opened, sending data." });

                    bStatus = m_COMDev.COMcomms.Write(m_COMDev.COMport, DataTx, m_COMDev.m_Timeout, 4);
                }
            }

            catch (Exception ex)
            {
                m_COMDev.COMcomms.ClosePort(m_COMDev.COMport);
                throw ex;
            }
            finally
            {
                m_COMDev.COMcomms.ClosePort(m_COMDev.COMport);
            }
            return bStatus;
        }
    }
}
