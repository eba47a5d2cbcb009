/*
 * Reads a data item table entry from a unit by building an OSAProtocol read request for a given
 * address and size and passing it to OSAProtocol.Transmit. The address enum uses the same
 * top-nibble layout as OSACommand's routing nodes, e.g. 0x50004000 falls under the hub node
 * 0x50000000, while the OBLETIA addresses mask to 0. Read reports only whether the transmit
 * succeeded.
 */
namespace SMS500Communication
{
    using System;

    class OSADIT
    {
        /// <summary>
        /// Read produces only DIT_ACK and DIT_SEND_FAIL of these values.
        /// </summary>
        public enum RESULT  : int
        {
            DIT_SIZE_ERROR             = -6,
            DIT_INSUFFICIENT_RESOURCES = -5,
            DIT_SEND_FAIL              = -4,
            DIT_TIMEOUT                = -3,
            DIT_NACK                   = -2,
            DIT_NOTFOUND               = -1,
            DIT_IDLE                   =  0,
            DIT_ACK                    =  1,
        }
        public enum ADDRESS : uint
        {
            OSADIT_LRD_FACTORY_DIT_ADDRESS           = 0x14000000,
            OSADIT_LRD_PRETEST_DIT_ADDRESS           = 0x13000000,

            CORE_RUNNING_VALUES_ADDRESS              = 0x30000000,
            CORE_PROTECTION_STATUS_ADDRESS           = 0x30001000,
            CORE_DSP_SETUP_STRUCTURE_ADDRESS         = 0x30002000,
            CORE_BREAKER_MONITOR_INFO_DIT_ADDRESS    = 0x30003000,
            CORE_CALIBRATION_STRUCTURE_ADDRESS       = 0x34000100,

            HUB_STATUS_ADDRESS                                   = 0x50000000,
            HUB_PROTECTION_MEASUREMENT_LIVE_ADDRESS              = 0x50001000,
            HUB_PROTECTION_MEASUREMENT_AVERAGED_ADDRESS          = 0x50002000,
            HUB_PROTECTION_RELAY_INFO_PACK_ADDRESS               = 0x50003000,
            HUB_CORE_STATUS_ADDRESS                              = 0x50004000,
            HUB_LRD_STATUS_ADDRESS                               = 0x50005000,
            HUB_DSP_MEASUREMENT_LIVE_ADDRESS                     = 0x50006000,

            HUB_FACTORY_DIT_ADDRESS                 = 0x54000000,
            OSADIT_HUB_SDCARD_FIRST_READ            = 0x55000000,
            OSADIT_HUB_SDCARD_NEXT_READ             = 0x55001000,
            OSADIT_HUB_SDCARD_FILE_WRITE_READ       = 0x55002000,

            PILOT_TAG_DIT_ADDRESS                   = 0x62000100,

            BREAKER_MONITOR_INFO_DIT_ADDRESS        = 0x74000100,
            BREAKER_MONITOR_FACTORY_DIT_ADDRESS     = 0x74000200,


            OBLETIA_FACTORY_DIT_ADDRESS             = 0x04000000,
            OBLETIA_CALIBRATION_DIT_ADDRESS         = 0x04000100,
            OBLETIA_SETTINGS_DIT_ADDRESS            = 0x04000200,
            OBLETIA_HISTORY_DIT_ADDRESS             = 0x04000300,
            OBLETIA_SETTINGS_B_DIT_ADDRESS          = 0x04000400,
            OBLETIA_FIRMWAREVER_DIT_ADDRESS         = 0x04100000,
            OBLETIA_STATUS_DIT_ADDRESS              = 0x04300000,

            TABLE_END = 0xFFFFFFFF
        };

        /// <summary>
        /// Has an empty body, so calling it changes nothing.
        /// </summary>
        public void Init()
        {

        }

        public RESULT Read(SMS500Comms commsExt, ADDRESS DITAddress, uint size)
        {
            // A fresh config and a fresh protocol object are made on each call, so no request
            // state carries over between reads within this class.
            OSAProtocol.TRANSMIT_CONFIG transmitConfig = new OSAProtocol.TRANSMIT_CONFIG();
            transmitConfig.retryCount = OSAProtocol.DEFAULT_RETRY;
            transmitConfig.timeOut = OSAProtocol.DEFAULT_TIMEOUT;
            transmitConfig.destinationAddress = 0x00000000;
            transmitConfig.requestType = OSAProtocol.REQUEST.READ;
            // The enum value is cast straight to UInt32, e.g. HUB_CORE_STATUS_ADDRESS sends
            // 0x50004000.
            transmitConfig.DITAddress_Command = (UInt32)DITAddress;
            transmitConfig.size = size;
            transmitConfig.SizeMax = size;

            OSAProtocol OSProtocol = new OSAProtocol();
            // Any result other than SUCCESSFUL maps to DIT_SEND_FAIL, so the more specific codes
            // such as DIT_TIMEOUT or DIT_NACK never come from this method.
            if (OSProtocol.Transmit(commsExt, transmitConfig, true) == OSAProtocol.RESULT.SUCCESSFUL)
            {
                return RESULT.DIT_ACK;
            }
            else
            {
                return RESULT.DIT_SEND_FAIL;
            }
        }
    }
}
