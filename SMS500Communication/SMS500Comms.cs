namespace SMS500Communication
{
    using System;
    using SMS500Communication.DTO;

    /// <summary>
    /// Reads, writes and commands a relay, one task at a time, through OSAProtocol over the comms
    /// of its device.
    /// </summary>
    public class SMS500Comms
    {
        /// <summary>
        /// Reads and writes of more bytes than one fragment holds go in fragments.
        /// </summary>
        private const uint FRAGMENT_SIZE = 256;

        internal OSDevice.Device m_Device;
        internal OSComms CommsInt;
        internal SMS500Task m_taskCurrent;

        /// <summary>
        /// Raised when a new task becomes the current one, the task as sender.
        /// </summary>
        public event ChangedTaskStateHandler ChangedTaskState;

        /// <summary>
        /// Raised when a task ends, the task as sender.
        /// </summary>
        public event CommsResultHandler CommsResult;

        public SMS500Comms(OSDevice.Device device)
        {
            m_Device = device;
            CommsInt = new OSComms(device);
        }

        /// <summary>
        /// Reads size bytes of the table at address; the task's Result is the decoded table, or the
        /// bytes for a table without a decoder or a fragmented read.
        /// </summary>
        internal bool Read(OSADIT.ADDRESS address, uint size)
        {
            StartTask(new SMS500Task(OSAProtocol.REQUEST.READ, (uint)address));
            bool bSuccess;
            if (size > FRAGMENT_SIZE)
            {
                new OSAProtocol().ReadFrag(this, NewConfig(OSAProtocol.REQUEST.READ, (uint)address, size, null), true);
                bSuccess = m_taskCurrent.taskState.bComplete;
                m_taskCurrent.Result = m_taskCurrent.taskState.payloadData;
            }
            else
            {
                bSuccess = new OSADIT().Read(this, address, size) == OSADIT.RESULT.DIT_ACK;
            }
            return EndTask(bSuccess);
        }

        /// <summary>
        /// Writes data to the table at address.
        /// </summary>
        internal bool Write(OSADIT.ADDRESS address, byte[] data)
        {
            StartTask(new SMS500Task(OSAProtocol.REQUEST.WRITE, (uint)address));
            OSAProtocol.TRANSMIT_CONFIG transmitConfig = NewConfig(OSAProtocol.REQUEST.WRITE, (uint)address, (uint)data.Length, data);
            bool bSuccess;
            if (data.Length > FRAGMENT_SIZE)
            {
                new OSAProtocol().WriteFrag(this, transmitConfig, true);
                bSuccess = m_taskCurrent.taskState.bComplete;
            }
            else
            {
                bSuccess = new OSAProtocol().Transmit(this, transmitConfig, true) == OSAProtocol.RESULT.SUCCESSFUL;
            }
            return EndTask(bSuccess);
        }

        /// <summary>
        /// Sends a command; true when the relay acknowledged it.
        /// </summary>
        internal bool Command(OSACommand.COMMANDS command)
        {
            StartTask(new SMS500Task(OSAProtocol.REQUEST.COMMAND, (uint)command));
            return EndTask(new OSAProtocol().Transmit(this, NewConfig(OSAProtocol.REQUEST.COMMAND, (uint)command, 0, null), true) == OSAProtocol.RESULT.SUCCESSFUL);
        }

        private static OSAProtocol.TRANSMIT_CONFIG NewConfig(OSAProtocol.REQUEST request, uint address, uint size, byte[] data)
        {
            return new OSAProtocol.TRANSMIT_CONFIG
            {
                requestType = request,
                retryCount = OSAProtocol.DEFAULT_RETRY,
                timeOut = OSAProtocol.DEFAULT_TIMEOUT,
                DITAddress_Command = address,
                Data = data,
                size = size,
                SizeMax = size
            };
        }

        private void StartTask(SMS500Task task)
        {
            m_taskCurrent = task;
            ChangedTaskState?.Invoke(task, EventArgs.Empty);
        }

        private bool EndTask(bool bSuccess)
        {
            CommsResult?.Invoke(m_taskCurrent, EventArgs.Empty);
            return bSuccess;
        }

        /// <summary>
        /// One read, write or command and the state of its exchange.
        /// </summary>
        public class SMS500Task
        {
            /// <summary>
            /// What the exchange has reached: progress, messages and the reply as it came.
            /// </summary>
            public class TaskState
            {
                public string sLastMsg;
                public int nProgress;
                public bool bComplete;
                public bool bException;
                public string sExceptionMsg;
                public OSAProtocol.PACKET packet = new OSAProtocol.PACKET();
                public byte[] payloadData = new byte[0];
                private byte[] m_byteData = new byte[0];

                /// <summary>
                /// The reply; setting it puts its bytes and, when they hold a whole header, the
                /// header into packet, and its payload into payloadData.
                /// </summary>
                public byte[] byteData
                {
                    get
                    {
                        return m_byteData;
                    }
                    set
                    {
                        m_byteData = value;
                        packet = new OSAProtocol.PACKET();
                        packet.Data.AddRange(value);
                        if (value.Length >= OSAProtocol.PACKET_HEADER_SIZE)
                        {
                            packet.Header = OSAProtocol.PROTOCOL_HEADER.Set(value);
                        }
                        payloadData = OSAProtocol.GetPayload(value);
                    }
                }
            }

            private readonly OSAProtocol.REQUEST m_Request;
            private readonly uint m_Address;

            public TaskState taskState { get; private set; }

            /// <summary>
            /// What a read brought back.
            /// </summary>
            public object Result { get; internal set; }

            internal SMS500Task(OSAProtocol.REQUEST request, uint address)
            {
                m_Request = request;
                m_Address = address;
                taskState = new TaskState();
            }

            /// <summary>
            /// Checks the reply against the type that answers the request (PT_RSP for a read,
            /// PT_ACK otherwise); a read's payload is then decoded into Result.
            /// </summary>
            internal bool ProcessData()
            {
                bool bRead = m_Request == OSAProtocol.REQUEST.READ;
                OSAProtocol.PACKET_TYPE expected = bRead ? OSAProtocol.PACKET_TYPE.PT_RSP : OSAProtocol.PACKET_TYPE.PT_ACK;
                if (new OSAProtocol().VerifyPacket(taskState.packet, expected) != OSAProtocol.VERIFY_PACKET.PASS)
                {
                    return false;
                }
                if (bRead)
                {
                    Result = Decode(taskState.payloadData);
                }
                return true;
            }

            private object Decode(byte[] payload)
            {
                ushort offset = 0;
                switch ((OSADIT.ADDRESS)m_Address)
                {
                    case OSADIT.ADDRESS.OBLETIA_SETTINGS_DIT_ADDRESS:
                        return new OBLETIA.Settings().Set(payload, ref offset);
                    case OSADIT.ADDRESS.OBLETIA_SETTINGS_B_DIT_ADDRESS:
                        return new OBLETIA.Settings_B().Set(payload, ref offset);
                    case OSADIT.ADDRESS.OBLETIA_STATUS_DIT_ADDRESS:
                        return new OBLETIA.Status().Set(payload, ref offset);
                    case OSADIT.ADDRESS.OBLETIA_FACTORY_DIT_ADDRESS:
                        return new OBLETIA.FactorySetup().Set(payload, ref offset);
                    case OSADIT.ADDRESS.OBLETIA_FIRMWAREVER_DIT_ADDRESS:
                        return new OBLETIA.FirmwareSetup().Set(payload, ref offset);
                    default:
                        return payload;
                }
            }
        }
    }
}
