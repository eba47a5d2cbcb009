/*
 * Defines the numbers used to address units: command codes, the routing node bases those codes are
 * masked against, and small routing ids. Routing depends only on the top four bits, so a new
 * command must carry its target node's nibble to reach that node. Init has an empty body.
 */
namespace SMS500Communication
{
    class OSACommand
    {
        /// <summary>
        /// The top four bits of each code pick the target, e.g. 0x3000000A &amp; ROUTING_NODE_MASK
        /// = 0x30000000 (core), and 0x10000001 goes to the LRD user node. The OBLETIA codes mask to
        /// 0, which matches no routing node.
        /// </summary>
        public enum COMMANDS : uint
        {
            /// <summary>
            /// Each relay output has a set/clear pair where set is even and clear is the next odd
            /// code, e.g. K3 set is 0x30000004 and K3 clear is 0x30000005.
            /// </summary>
            OSACOMMANDS_CORE_K1_SET                         = 0x30000000,
            OSACOMMANDS_CORE_K1_CLEAR                       = 0x30000001,
            OSACOMMANDS_CORE_K2_SET                         = 0x30000002,
            OSACOMMANDS_CORE_K2_CLEAR                       = 0x30000003,
            OSACOMMANDS_CORE_K3_SET                         = 0x30000004,
            OSACOMMANDS_CORE_K3_CLEAR                       = 0x30000005,
            OSACOMMANDS_CORE_K4_SET                         = 0x30000006,
            OSACOMMANDS_CORE_K4_CLEAR                       = 0x30000007,
            OSACOMMANDS_CORE_K5_SET                         = 0x30000008,
            OSACOMMANDS_CORE_K5_CLEAR                       = 0x30000009,
            OSACOMMANDS_CORE_SSR9_SET                       = 0x3000000A,
            OSACOMMANDS_CORE_SSR9_CLEAR                     = 0x3000000B,
            OSACOMMANDS_CORE_SSR10_SET                      = 0x3000000C,
            OSACOMMANDS_CORE_SSR10_CLEAR                    = 0x3000000D,

            OSACOMMANDS_DSP_PILOTWIRE_OFF                   = 0x40000000,
            OSACOMMANDS_DSP_PILOTWIRE_POSITIVE              = 0x40000001,
            OSACOMMANDS_DSP_PILOTWIRE_NEGATIVE              = 0x40000002,
            OSACOMMANDS_DSP_PILOTWIRE_TOGGLE                = 0x40000003,

            /// <summary>
            /// Pilot tag codes start at 0x60000001, so 0x60000000 itself is not a pilot tag
            /// command.
            /// </summary>
            OSACOMMANDS_PILOTTAG_LOW_POWER                  = 0x60000001,
            OSACOMMANDS_PILOTTAG_LED_TOGGLE                 = 0x60000002,
            OSACOMMANDS_PILOTTAG_COMMS_LED_TOGGLE           = 0x60000003,

            OSACOMMANDS_HUB_SDCARD_OPEN_DIR                 = 0x50000004,
            OSACOMMANDS_HUB_SDCARD_OPEN_FILE                = 0x50000005,
            OSACOMMANDS_HUB_SDCARD_CLOSE_FILE               = 0x50000006,
            OSACOMMANDS_HUB_SDCARD_CREATE_DIR               = 0x50000007,
            OSACOMMANDS_HUB_SDCARD_DEL_DIR                  = 0x50000008,
            OSACOMMANDS_HUB_SDCARD_DEL_FILE                 = 0x50000009,
            OSACOMMANDS_HUB_SDCARD_SET_FILE_ATT             = 0x5000000A,
            OSACOMMANDS_HUB_SDCARD_FORMAT_VOL               = 0x5000000B,

            /// <summary>
            /// Core bootloader activation sits at 0x3000010A and 0x3000010B, outside the 0x30000000
            /// to 0x3000000D relay run, but it still masks to the core node.
            /// </summary>
            OSACOMMANDS_CORE_ACTIVATE_BTL                   = 0x3000010A,
            OSACOMMANDS_LRD_ACTIVATE_BTL                    = 0x10000001,
            OSACOMMANDS_CORE_ACTIVATE_DSP_BTL               = 0x3000010B,

            /// <summary>
            /// Follows the hub SD card run (0x50000004 to 0x5000000B) as the next hub code.
            /// </summary>
            OSACOMMANDS_HUB_HUB_BOOTLOAD_START              = 0x5000000C,

            OBLETIA_OSACOMMANDS_TRIP_TEST                   = 0x01,
            OBLETIA_OSACOMMANDS_TRIP_RESET                  = 0x02,
            OBLETIA_OSACOMMANDS_TRIP_THRESHOLD              = 0x03,
            OBLETIA_OSACOMMANDS_TRIP_TIME                   = 0x04,
            OBLETIA_OSACOMMANDS_START_RECORD_PRI            = 0x05,
            OBLETIA_OSACOMMANDS_STOP_RECORD_PRI             = 0x06,
            OBLETIA_OSACOMMANDS_START_RECORD_SEC            = 0x07,
            OBLETIA_OSACOMMANDS_STOP_RECORD_SEC             = 0x08,
            OBLETIA_OSACOMMANDS_START_RT_CURRENT            = 0x0B,
            OBLETIA_OSACOMMANDS_STOP_RT_CURRENT             = 0x0C,

            /// <summary>
            /// Masking 0xFFFFFFFF with ROUTING_NODE_MASK gives 0xF0000000, the same bits as
            /// ROUTING_FU2 once cast to uint.
            /// </summary>
            OSACOMMANDS_MAX                                 = 0xFFFFFFFF,
        };

        /// <summary>
        /// This is a static field rather than a const, so its value can be reassigned at run time,
        /// and every masked comparison uses whatever it holds at that moment.
        /// </summary>
        public static uint ROUTING_NODE_MASK = 0xF0000000;

        /// <summary>
        /// This enum is declared as int, so nodes at 0x80000000 and above need unchecked to fit.
        /// Cast to uint before comparing with a masked value.
        /// </summary>
        public enum ROUTING_NODES : int
        {
            ROUTING_NODE_LRD_USER               = 0x10000000,
            ROUTING_NODE_CORE                   = 0x30000000,
            ROUTING_NODE_DSP                    = 0x40000000,
            ROUTING_NODE_HUB                    = 0x50000000,
            ROUTING_NODE_PILOT_TAG              = 0x60000000,
            ROUTING_NODE_BREAKER_MON            = 0x70000000,
            ROUTING_NODE_MODBUS                 = unchecked((int)0x90000000),
            ROUTING_NODE_PTSI                   = unchecked((int)0xA0000000),
            ROUTING_FU2                         = unchecked((int)0xF0000000)
        }

        /// <summary>
        /// Each id equals the top nibble of the matching node, so shifting left by 28 converts one
        /// to the other: ROUTING_ID_CORE 3 &lt;&lt; 28 = 0x30000000. ROUTING_ID_LRD_INT 2 has no
        /// entry in ROUTING_NODES, and 15 &lt;&lt; 28 gives a negative int with the same bits as
        /// the unchecked ROUTING_FU2.
        /// </summary>
        public enum ROUTING_IDs : int
        {
            ROUTING_ID_LRD_USER                 = 1,
            ROUTING_ID_LRD_INT                  = 2,
            ROUTING_ID_CORE                     = 3,
            ROUTING_ID_DSP                      = 4,
            ROUTING_ID_HUB                      = 5,
            ROUTING_ID_PILOT_TAG                = 6,
            ROUTING_ID_BREAK_MON                = 7,
            ROUTING_ID_MODBUS                   = 9,
            ROUTING_ID_PTSI                     = 10,
            ROUTING_ID_FU2                      = 15,
        };

        /// <summary>
        /// Has an empty body, so calling it changes nothing.
        /// </summary>
        public void Init()
        {

        }
    }
}
