namespace SMS500Communication
{
    using System;
    using System.IO.Ports;

    public class OSDevice
    {
        /// <summary>
        /// Class for storing basic device information
        /// </summary> 
        public OSDevice() { }

        /// <summary>
        /// Base class for every connection kind. ID is always set to 0 here, and m_Timeout stays 0
        /// unless a subclass sets it.
        /// </summary>
        public abstract class Device
        {
            public int? ID { get; set; }
            public string CoreSN { get; set; }

            public string Name { get; set; }
            public string Description { get; set; }

            public int m_Timeout { get; set; }

            /// <summary>
            /// When true, WriteRead_COM leaves the COM port open after an exchange.
            /// </summary>
            public bool m_RemoteConnection { get; set; }

            /// <summary>
            /// Constructor class intended to be used as a base class for defining Comms Devices used by the OSVisualiser and other dirived class objects
            /// </summary>
            /// <param name="CoreSerialNo">A string of the serial number associated with the device unit</param>
            public Device(string CoreSerialNo)
            {
                CoreSN = CoreSerialNo;

                ID = 0;
            }
        }

        /// <summary>
        /// COM port device container class for the Comms Modules
        /// </summary>
        public class COMDevice : Device
        {
            public string m_PortName { get; set; }
            public int m_BaudRate { get; set; }
            public int m_DataBits { get; set; }
            public Parity m_Parity { get; set; }
            public StopBits m_StopBits { get; set; }


            /// <summary>
            /// Created by OSComms on first use and reused while the port stays open.
            /// </summary>
            internal SerialPort COMport { get; set; }
            internal SerialComms COMcomms { get; set; }


            /// <summary>
            /// Defaults to 115200 baud, 8 data bits, no parity, one stop bit and a 2000 ms timeout.
            /// It also keeps the port open between exchanges.
            /// </summary>
            public COMDevice(string SerialNo, string PortName, int BaudRate = 115200, int DataBits = 8, Parity pParity = Parity.None, StopBits sStopBits = StopBits.One, int Timeout = 2000) : base(SerialNo)
            {
                m_PortName = PortName;
                m_BaudRate = BaudRate;
                m_DataBits = DataBits;
                m_Parity = pParity;
                m_StopBits = sStopBits;
                m_Timeout = Timeout;
                m_RemoteConnection = true;
            }
        }

        /// <summary>
        /// USB port device container class for the Comms Modules
        /// </summary>
        public class USBDevice : Device
        {
            /// <summary>
            /// The Renrozo device id found by GetAllDevices. ID stays 0.
            /// </summary>
            public int? m_USBDevID { get; set; }

            public USBDevice(string CoreSerialNo, int? USBDeviceID) : base(CoreSerialNo)
            {
                // Initialise the local variables.
                m_USBDevID = USBDeviceID;

                // USB devices leave m_Timeout at 0, and the USB path uses the protocol default
                // timeout instead.
                m_RemoteConnection = false;
            }

        }

        /// <summary>
        /// Stores Network/IP port device information.
        /// </summary>
        public class ETHDevice : Device
        {
            /// <summary>
            /// String variable holding the IP address of the unit
            /// </summary>
            /// 
            public string m_IPAddress { get; set; }

            /// <summary>
            /// Integer variable holding the TCP port address of the connection to the unit.
            /// </summary>
            public int m_Port { get; set; }

            /// <summary>
            /// Constructor class for the <c>ETHDevice</c> device container.
            /// </summary>
            /// <param name="CoreSerialNo">A string of the serial number associated with the unit</param>
            /// <param name="IPAddress">A string holding the IP address of the unit</param>
            /// <param name="Port">An integer holding the TCP port used for the TCP connection to the unit</param>
            /// <param name="Timeout">An integer holding the Timeout in milliseconds to be used for the transmitt and receive time out</param>
            /// <param name="RemoteConnection">A boolean indicating whether the connection is a remote one</param>
            public ETHDevice(string CoreSerialNo, string IPAddress, int Port, int Timeout, bool RemoteConnection = true) : base(CoreSerialNo)
            {
                // OSComms has no path for this type, so an OSComms built from it sends nothing.
                m_IPAddress = IPAddress;
                m_Port = Port;
                m_Timeout = Timeout;
                m_RemoteConnection = RemoteConnection;
            }
        }

    }
}
