/*
 * Builds, sends and checks framed packets for a device link: each frame is a 36-byte header, an
 * optional payload, an ETX byte and a CRC-16 CCITT over everything before the CRC. Transmit sends
 * one request and retries until the current task's ProcessData accepts the reply. ReadFrag and
 * WriteFrag split larger transfers into 256-byte blocks, step the command by 0x100 per block and
 * check each reply with VerifyPacket. All three report through commsExt.m_taskCurrent.taskState,
 * which carries reply bytes, the parsed packet, payload, progress and completion flags between
 * them and the task, and the static PCSerialNumber is stamped as source address on every frame.
 * ProcessPacket and ProcessPacketBool fill objects from raw bytes or bit lists by walking their
 * properties in order.
 */
using BeldeNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SMS500Communication
{
    public class OSAProtocol
    {
        /// <summary>
        /// Values are written as a single byte into PROTOCOL_HEADER.PacketType, so every member
        /// fits 0 to 255; members without a value continue from the previous one, making
        /// PT_SET_CRYPT 66 and PT_GET_FRAG 131.
        /// </summary>
        public enum PACKET_TYPE
        {
            PT_NONE = 0,
            PT_CMD = 1,
            PT_SET = 2,
            PT_GET = 3,
            PT_ACK = 4,
            PT_NAK = 5,
            PT_RSP = 6,
            PT_GLB = 7,
            PT_BCT = 8,
            PT_RS = 9,
            PT_GLB_RSP = 10,
            PT_GLB_ACK = 11,
            PT_GLB_GET = 12,
            PT_CMD_CRYPT = 65,                              // Encrypted Commands
            PT_SET_CRYPT,                                   // Encrypted Set Command
            PT_SET_FRAG = 130,
            PT_GET_FRAG,
            PT_MAX = 0xFF
        };

        /// <summary>
        /// Request kinds as the caller states them. With translateRequestType true the send methods
        /// map them to PACKET_TYPE values; otherwise the number is cast directly, so READ 1 becomes
        /// PT_CMD 1, WRITE 2 becomes PT_SET 2 and COMMAND 3 becomes PT_GET 3.
        /// </summary>
        internal enum REQUEST
        {
            READ = 1,
            WRITE = 2,
            COMMAND = 3,
            BROADCAST_READ = 0xFF
        }

        /// <summary>
        /// Each node value is the ROUTING_ID of the same name placed in the top four bits, e.g.
        /// CORE 3 &lt;&lt; 28 = 0x30000000 and PTSI 10 &lt;&lt; 28 = 0xA0000000, so a node can be
        /// ORed into a 32-bit address.
        /// </summary>
        private enum ROUTING_NODES : int
        {
            LRD_USER = 0x10000000,
            CORE = 0x30000000,
            DSP = 0x40000000,
            HUB = 0x50000000,
            PILOT_TAG = 0x60000000,
            BREAKER_MON = 0x70000000,
            /// <summary>
            /// Values from 0x90000000 up exceed int.MaxValue, so unchecked casts store them as
            /// negative ints with the same bit pattern.
            /// </summary>
            MODBUS = unchecked((int)0x90000000),
            PTSI = unchecked((int)0xA0000000),
            FU2 = unchecked((int)0xF0000000)
        };

        /// <summary>
        /// Failures are negative, IDLE is zero and the pending and success states are positive, so
        /// the sign alone separates a failure from any other state.
        /// </summary>
        internal enum RESULT
        {
            INSUFFICIENT_RESOURCES = -4,
            SEND_FAIL = -3,
            TIMEOUT = -2,
            NEGATIVE_ACKNOWLEDGEMENT = -1,
            IDLE = 0,
            PENDING = 1,
            SUCCESSFUL = 2,
        }

        private enum ROUTING_ID : short
        {
            LRD_USER = 1,
            LRD_INT,
            CORE,
            DSP,
            HUB,
            PILOT_TAG,
            BREAK_MON,
            MODBUS = 9,
            PTSI,
	        FU2 = 15,
        }
        
        public enum VERIFY_PACKET
        {
            FAIL_STX,
            FAIL_PL,
            FAIL_ETX,
            FAIL_CRC,
            FAIL_PT,
            BUSY,
            PASS
        }

        /// <summary>
        /// Used by Transmit only when TRANSMIT_CONFIG.retryCount is zero; ReadFrag and WriteFrag
        /// use their own fixed count of five.
        /// </summary>
        internal static byte DEFAULT_RETRY = 2;          
		internal static uint INFINITE_RETRY = 0xFFFFFFFF;
        internal static UInt16 DEFAULT_TIMEOUT = 1000;
        internal static UInt32 TIMEOUT = 0x7FFFFFFF;
        internal static UInt16 PAYLOAD_SIZE = 300;
        /// <summary>
        /// Payload plus four bytes: 300 + 4 = 304.
        /// </summary>
        internal static UInt16 PACKET_DATA_SIZE = (UInt16)(PAYLOAD_SIZE + 4);
        internal static Byte STX = 0x02;        // Packet header
        internal static Byte ETX = 0x03;        // Packet terminating character
        internal static Byte PACKET_VERSION = 1;
        /// <summary>
        /// Matches the bytes PROTOCOL_HEADER.GetClassData writes: 1+1+2+1+1+2 = 8 plus seven 4-byte
        /// fields = 36. AssemblePacket's lengths and GetPayload's slicing both depend on this
        /// value.
        /// </summary>
        internal static Byte PACKET_HEADER_SIZE = 0x24; //36 bytes
        /// <summary>
        /// Static, so every OSAProtocol instance writes the same value into SourceAddress; setting
        /// ComputerSerialNumber changes the source of every frame assembled afterwards.
        /// </summary>
        static private uint PCSerialNumber = 0x91234567;
        public static uint ComputerSerialNumber
        {
            get 
            {
                return PCSerialNumber;
            }
            set
            {
                PCSerialNumber = value;
            }
        }
        
        public void Init()
        {
            
        }

        /// <summary>
        /// Expects packet.Data to hold the whole received frame in AssemblePacket's layout. The
        /// checks run in the order STX, packet type, ETX, CRC, and the first one that fails is
        /// returned; PT_NONE skips the type check.
        /// </summary>
        public OSAProtocol.VERIFY_PACKET VerifyPacket(PACKET packet, PACKET_TYPE expectedPacketType = PACKET_TYPE.PT_NONE)
        {
            if (packet.Header.SOP != STX)
            {
                return VERIFY_PACKET.FAIL_STX;
            }

            if (expectedPacketType != PACKET_TYPE.PT_NONE)
            {
                if (packet.Header.PacketType != (byte)expectedPacketType)
                {
                    return VERIFY_PACKET.FAIL_PT;
                }
            }

            // PacketLength counts header, payload and ETX but not the CRC, so ETX sits at index
            // PacketLength-1; a Data list shorter than that makes the indexer throw instead of
            // returning a result.
            if (packet.Data[packet.Header.PacketLength -1] != ETX)
            {
                return VERIFY_PACKET.FAIL_ETX;
            }

            // The CRC is computed over every byte except the last two, i.e. header, payload and
            // ETX, the same span AssemblePacket feeds to the CRC before appending it.
            Byte[] dataWithoutCRC = new Byte[packet.Data.Count() - 2];
            packet.Data.CopyTo(0, dataWithoutCRC, 0, packet.Data.Count() - 2);
            
            byte[] crc = new byte[2];
            packet.Data.CopyTo(dataWithoutCRC.Length, crc, 0, 2);
            UInt16 calculatedCRC = BitConverter.ToUInt16(OSCommsCRC.CRC_16_CCITT.Compute(dataWithoutCRC), 0);
            // The last two bytes of the frame are read as the received CRC in the machine's byte
            // order.
            UInt16 ReceivedCRC = BitConverter.ToUInt16(crc, 0);
            
            return (calculatedCRC == ReceivedCRC) ? VERIFY_PACKET.PASS : VERIFY_PACKET.FAIL_CRC;
        }

        /// <summary>
        /// Sends one request and hands each reply to the current task's ProcessData, repeating
        /// until a reply is accepted or the attempts run out. The value returned is the status of
        /// the last attempt.
        /// </summary>
        internal OSAProtocol.RESULT Transmit(SMS500Comms commsExt, TRANSMIT_CONFIG transferConfig, bool translateRequestType = true)
        {
            Common.WriteLogFile("OSAProtocol.Transmit >> begin execution");
            // Creating the packet generation input variables.

            commsExt.m_taskCurrent.taskState.sLastMsg = "About to transmit";
            commsExt.m_taskCurrent.taskState.nProgress = 0;

            OSAProtocol.RESULT transStatus = OSAProtocol.RESULT.SUCCESSFUL;
            uint retry;
            uint numPackets = 1;//default
            PACKET_CONFIG packetConfig = new PACKET_CONFIG();

            // A retryCount of zero selects DEFAULT_RETRY (2); any other value is the number of
            // attempts.
            retry = (transferConfig.retryCount == 0) ? DEFAULT_RETRY : transferConfig.retryCount;

            // numPackets feeds only FragCount here: one plus one per full 255 bytes, counted from
            // size when there is no data and from the data length otherwise. E.g. size 600 gives 1
            // + 2 = 3 and FragCount 2.
            if(transferConfig.Data == null || transferConfig.Data.Length == 0 )
            {
                numPackets += (transferConfig.size / 255);                
            }
            else if(transferConfig.Data != null)
            {
                numPackets += (uint)transferConfig.Data.Length / 255;
            }          

            Common.WriteLogFile("OSAProtocol.Transmit >> This is NOT fragmented commnucation");

            while (retry > 0)
            {               

                #region Assemble Packet

                // The config is rebuilt on every attempt because packetConfig.Data is replaced by
                // the assembled frame at the end of this region; restoring it from transferConfig
                // keeps a retry from wrapping the previous frame a second time.
                packetConfig.command = transferConfig.DITAddress_Command;
                // The routing-node bits of the command are merged with the caller's destination,
                // so the header address carries both.
                packetConfig.destinationAddress = 
                    ( transferConfig.DITAddress_Command & OSACommand.ROUTING_NODE_MASK) | transferConfig.destinationAddress;
                packetConfig.Data = transferConfig.Data;
                packetConfig.DITLength = transferConfig.size;
                packetConfig.SizeMax = transferConfig.SizeMax;
                packetConfig.ID = 0;
                packetConfig.FragCount = numPackets - 1;

                if (translateRequestType == true)
                {
                    switch (transferConfig.requestType)
                    {
                        case OSAProtocol.REQUEST.WRITE:
                            {
                                packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_SET;
                                break;
                            }
                        case OSAProtocol.REQUEST.READ:
                            {
                                packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_GET;
                                break;
                            }
                        case OSAProtocol.REQUEST.COMMAND:
                            {
                                packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_CMD;
                                break;
                            }
                        // A broadcast read goes out as PT_GLB_GET with destination 0, replacing
                        // the address computed above.
                        case OSAProtocol.REQUEST.BROADCAST_READ:
                            {
                                packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_GLB_GET;
                                packetConfig.destinationAddress = 0;
                                break;
                            }
                        // Request values with no case of their own are cast straight to a packet
                        // type.
                        default:
                            {
                                packetConfig.PacketType = (OSAProtocol.PACKET_TYPE)transferConfig.requestType;
                                break;
                            }
                    }
                }
                else
                {
                    packetConfig.PacketType = (OSAProtocol.PACKET_TYPE)transferConfig.requestType;
                }
                
                // check if packet length is zero
                switch(packetConfig.PacketType)
                {
                    // A PT_SET must state how many bytes it writes. A zero DITLength throws before
                    // anything is sent, and because this is outside the try below, the exception
                    // reaches the caller instead of counting as a failed attempt.
                    case OSAProtocol.PACKET_TYPE.PT_SET:
                        {
                            if (packetConfig.DITLength == 0)
                            {
                                throw new System.Exception("DITLenght cannot be zero.");
                            }
                            break;
                        }
                }
                
                // From here on Data holds the complete wire frame, not the payload.
                packetConfig.Data = AssemblePacket(packetConfig);

                #endregion

                #region Comm

                try
                {
                    // WriteRead sends the frame and returns the reply bytes, which are stored for
                    // ProcessData on the current task to interpret.
                    byte[] byteData = commsExt.CommsInt.WriteRead(packetConfig.Data);
                    commsExt.m_taskCurrent.taskState.byteData = byteData;

                    if (commsExt.m_taskCurrent.ProcessData() == true)
                    {
                        transStatus = OSAProtocol.RESULT.SUCCESSFUL;
                        // Setting retry to 1 lets the decrement at the end of the loop reach zero,
                        // so a success ends the loop.
                        retry = 1;
                    }
                    else
                    {
                        // A rejected reply keeps the loop running until the attempts run out.
                        transStatus = OSAProtocol.RESULT.NEGATIVE_ACKNOWLEDGEMENT;
                    }
                }

                catch (Exception exception)
                {
                    // An exception from sending or processing is recorded on the task state and,
                    // like a rejection, uses up one attempt.
                    transStatus = RESULT.SEND_FAIL;
                    commsExt.m_taskCurrent.taskState.sExceptionMsg = exception.Message;
                    commsExt.m_taskCurrent.taskState.bException = true;
                }

                finally
                {
                    // Runs after every attempt, so the task reports complete at 100% even after an
                    // attempt that failed and will be retried.
                    commsExt.m_taskCurrent.taskState.bComplete = true;
                    commsExt.m_taskCurrent.taskState.nProgress = 100;
                }

                #endregion

                retry--;
            }

            return transStatus;
        }

        /// <summary>
        /// Reads size bytes in blocks of at most 256, one request per block. Each verified PT_RSP
        /// reply adds its payload, reduces the remaining count and moves the command on by 0x100.
        /// The five retries are shared by the whole transfer, not granted per block.
        /// </summary>
        internal OSAProtocol.RESULT ReadFrag(SMS500Comms commsExt, TRANSMIT_CONFIG transferConfig, bool translateRequestType)
        {
            Common.WriteLogFile("OSAProtocol.ReadFrag >> Executing function");

            OSAProtocol.RESULT transStatus = OSAProtocol.RESULT.SUCCESSFUL;
            List<byte> dataBytes = new List<byte>();
            OSComms device = new OSComms(commsExt.m_Device);
            PACKET_CONFIG packetConfig = new PACKET_CONFIG();
            OSAProtocol.VERIFY_PACKET packetVerify;

            bool bComplete = false;
            // The first request is the final one when it asks for the whole size.
            bool bLastPacket = transferConfig.size < 0x101;

            uint retry = 5;

            uint numPackets;
            uint nFragCount = 0;
            uint byteCount = transferConfig.size;

            // Block count: size/256, plus one for a partial last block, or one when size is below
            // 256. E.g. 600 gives 2 + 1 = 3, 512 gives 2, 256 gives 1, and 100 or 0 give 1.
            numPackets = transferConfig.size / 256;

            if ((transferConfig.size > 256) && ((transferConfig.size % 256) != 0) || (transferConfig.size < 256))
            {
                numPackets++;
            }

            // READ and WRITE map to the fragment packet types; other requests, or calls without
            // translation, cast the number directly.
            if (translateRequestType == true)
            {
                switch (transferConfig.requestType)
                {
                    case OSAProtocol.REQUEST.READ:
                        {
                            packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_GET_FRAG;
                            break;
                        }
                    case OSAProtocol.REQUEST.WRITE:
                        {
                            packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_SET_FRAG;
                            break;
                        }
                    default:
                        {
                            packetConfig.PacketType = (OSAProtocol.PACKET_TYPE)transferConfig.requestType;
                            break;
                        }
                }
            }
            else
            {
                packetConfig.PacketType = (OSAProtocol.PACKET_TYPE)transferConfig.requestType;
            }

            #region Assemble Packet

            packetConfig.command = transferConfig.DITAddress_Command;
            packetConfig.destinationAddress =
                (transferConfig.DITAddress_Command & OSACommand.ROUTING_NODE_MASK) | transferConfig.destinationAddress;
            packetConfig.ID = 0;
            packetConfig.SizeMax = transferConfig.SizeMax;
            // Each request asks for at most 256 bytes: with 600 remaining it asks for 256, with 88
            // remaining it asks for 88.
            packetConfig.DITLength = (byteCount > 0x100) ? 0x100 : byteCount;
            packetConfig.Data = AssemblePacket(packetConfig);

            #endregion

            // The first request is sent before the loop and outside its try, so a failure here
            // reaches the caller; the loop itself only evaluates replies and sends follow-up
            // requests.
            commsExt.m_taskCurrent.taskState.byteData = device.WriteRead(packetConfig.Data);

            while (!bComplete)
            {
                if (retry == 0)
                {
                    break;
                }

                try
                {
                    // The check uses taskState.packet, not the byteData stored above; this method
                    // only assigns packet itself in the catch block.
                    packetVerify = new OSAProtocol().VerifyPacket(commsExt.m_taskCurrent.taskState.packet, OSAProtocol.PACKET_TYPE.PT_RSP);
                    if (packetVerify == OSAProtocol.VERIFY_PACKET.PASS)
                    {
                        packetConfig.Data = new Byte[0];
                        nFragCount++;
                        dataBytes.AddRange(commsExt.m_taskCurrent.taskState.payloadData);

                        // Trace for size 600: after the first block byteCount is 344 and the next
                        // request asks for 256; after the second it is 88; the third reply reaches
                        // the break below.
                        byteCount -= (uint)(commsExt.m_taskCurrent.taskState.payloadData.Length);
                        packetConfig.DITLength = (byteCount > 0x100) ? 0x100 : byteCount;
                        // Each block sits 0x100 further on in the command value, so the next
                        // request names the following block.
                        packetConfig.command += 0x100;

                        // bLastPacket was set when the request for the final block went out, so
                        // this reply ends the transfer. The break leaves the loop, but the finally
                        // block still runs and marks completion.
                        if (bLastPacket == true)
                        {
                            break;
                        }
                        
                        // Once no more than 256 bytes remain, the request about to be sent is the
                        // last one.
                        if(byteCount < 0x101)
                        {
                            bLastPacket = true;
                        }
                        
                        if(!bComplete)
                        {
                            packetConfig.Data = AssemblePacket(packetConfig);
                        }

                        // The previous reply is cleared before the next request's reply is stored.
                        commsExt.m_taskCurrent.taskState.byteData = new Byte[0];
                        commsExt.m_taskCurrent.taskState.byteData = device.WriteRead(packetConfig.Data);
                    }
                    else
                    {
                        // A reply that fails verification resends the last assembled request
                        // unchanged and uses one of the shared retries.
                        transStatus = RESULT.NEGATIVE_ACKNOWLEDGEMENT;
                        commsExt.m_taskCurrent.taskState.byteData = device.WriteRead(packetConfig.Data);
                        retry--;
                    }
                }
                catch (Exception exception)
                {
                    transStatus = RESULT.SEND_FAIL;
                    commsExt.m_taskCurrent.taskState.sExceptionMsg = exception.Message;
                    commsExt.m_taskCurrent.taskState.bException = true;
                    // Replacing the packet with an empty one makes the next VerifyPacket fail on
                    // STX, because SOP 0 is not 0x02, so the request is sent again through the
                    // else branch.
                    commsExt.m_taskCurrent.taskState.packet = new PACKET();
                    retry--;
                }
                finally
                {
                    // Completion depends only on the count of verified blocks against numPackets,
                    // and the collected payload is published to the task state only then. Progress
                    // is blocks over total, e.g. 1 of 3 gives 33.
                    if (nFragCount == numPackets)
                    {
                        bComplete = true;
                        commsExt.m_taskCurrent.taskState.payloadData = dataBytes.ToArray();
                    }
                    commsExt.m_taskCurrent.taskState.bComplete = bComplete;
                    commsExt.m_taskCurrent.taskState.nProgress = (ushort)(nFragCount * 100 / numPackets);
                }
            }

            return transStatus;
        }

        /// <summary>
        /// Writes Data in 256-byte blocks, as PT_SET_FRAG requests by default, and waits for a
        /// PT_ACK after each one. A failed block is rebuilt and sent again unchanged, with five
        /// retries shared by the whole transfer.
        /// </summary>
        internal OSAProtocol.RESULT WriteFrag(SMS500Comms commsExt, TRANSMIT_CONFIG transferConfig, bool translateRequestType)
        {
            OSAProtocol.RESULT transStatus = OSAProtocol.RESULT.SUCCESSFUL;
            uint retry = 5;
            uint numPackets;
            uint nOffset = 0;
            PACKET_CONFIG packetConfig = new PACKET_CONFIG();
            bool bFirst = false;
            bool bIsComplete = false;
            OSAProtocol.VERIFY_PACKET packetVerify;

            //Modulo is to count number of 256 packets
            numPackets = ( (uint)transferConfig.Data.Length / 256);

            // Same block count as ReadFrag, taken from the data length: 600 bytes give 3 blocks,
            // 512 give 2.
            if ((transferConfig.Data.Length > 256) && ((transferConfig.Data.Length % 256) != 0) || (transferConfig.Data.Length < 256))
            {
                numPackets ++;
            }

            // READ and WRITE map to the fragment packet types; other requests, or calls without
            // translation, cast the number directly.
            if (translateRequestType == true)
            {
                switch (transferConfig.requestType)
                {                   
                    case OSAProtocol.REQUEST.READ:
                        {
                            packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_GET_FRAG;
                            break;
                        }
                    case OSAProtocol.REQUEST.WRITE:
                        {
                            packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_SET_FRAG;
                            break;
                        }
                    default:
                        {
                            packetConfig.PacketType = (OSAProtocol.PACKET_TYPE)transferConfig.requestType;
                            break;
                        }
                }
            }
            else
            {
                packetConfig.PacketType = (OSAProtocol.PACKET_TYPE)transferConfig.requestType;
            }

            // check if packet length is zero
            switch (packetConfig.PacketType)
            {
                case OSAProtocol.PACKET_TYPE.PT_SET:
                    {
                        if (packetConfig.DITLength == 0)
                        {
                            throw new System.Exception("DITLenght cannot be zero.");
                        }
                        break;
                    }
            }

            #region Assemble Packet
            packetConfig.command = transferConfig.DITAddress_Command;

            packetConfig.destinationAddress =
                (transferConfig.DITAddress_Command & OSACommand.ROUTING_NODE_MASK) | transferConfig.destinationAddress;
            packetConfig.ID = 0;
            // Data must hold at least 256 bytes, or this first Array.Copy throws before anything
            // is sent.
            Byte[] dataNew = new Byte[256];

            Array.Copy(transferConfig.Data, 0, dataNew, 0, 256);  
                      
            OSComms comms = new OSComms(commsExt.m_Device);           

            while (!bIsComplete)
            {
                if (retry == 0)
                {
                    break;
                }

                #region packet_settings
                packetConfig.Data = dataNew;
                // The first block's header announces the total length (600 in the example); later
                // blocks announce their own length (256, then 88).
                packetConfig.DITLength = (uint)(bFirst == false ? transferConfig.Data.Length : packetConfig.Data.Length);
                packetConfig.SizeMax = transferConfig.SizeMax;
                // FragCount counts down the blocks still to send, this one included: 3, 2, 1 for
                // 600 bytes.
                packetConfig.FragCount = numPackets - nOffset;

                #endregion

                // Assembled again on each pass from dataNew, so a retry sends the same block.
                packetConfig.Data = AssemblePacket(packetConfig);

                #endregion

                try
                {
                    commsExt.m_taskCurrent.taskState.byteData = comms.WriteRead(packetConfig.Data);
                    packetVerify = new OSAProtocol().VerifyPacket(commsExt.m_taskCurrent.taskState.packet, OSAProtocol.PACKET_TYPE.PT_ACK);
                    

                    if (packetVerify == OSAProtocol.VERIFY_PACKET.PASS)
                    {
                        // Only an ACK advances the offset and selects the next block; block number
                        // nOffset times 256 gives its start in Data.
                        nOffset++;
                        bFirst = true;

                        // When one block remains it takes the tail of Data: 600 % 256 = 88 bytes
                        // from index 512. An exact multiple of 256 gives a full 256-byte tail.
                        if (numPackets - nOffset == 1)
                        {
                            uint count = (uint)(transferConfig.Data.Length) % 256;
                            count = (count == 0) ? 256 : count;
                            dataNew = new Byte[count];
                            Array.Copy(transferConfig.Data, (transferConfig.Data.Length - count), dataNew, 0, count);
                        }
                        else if ((numPackets - nOffset) > 1)
                        {
                            dataNew = new Byte[ 256 ];
                            Array.Copy(transferConfig.Data, (long)(nOffset * 256), dataNew, 0, 256);
                        }
                        // The command advances by 0x100 per acknowledged block, the same block
                        // addressing ReadFrag uses.
                        packetConfig.command += 0x100;
                    }
                    else
                    {
                        transStatus = RESULT.NEGATIVE_ACKNOWLEDGEMENT;
                        // A rejection uses one shared retry without moving on to the next block.
                        retry--;
                    }
                }
                catch (System.Exception exception)
                {
                    // An exception also uses one shared retry and leaves the same block to be sent
                    // again.
                    transStatus = RESULT.SEND_FAIL;
                    commsExt.m_taskCurrent.taskState.sExceptionMsg = exception.Message;
                    commsExt.m_taskCurrent.taskState.bException = true;
                    retry--;
                }
                finally
                {
                    // Completes once every block has been acknowledged. Progress is acknowledged
                    // blocks over total, e.g. 2 of 3 gives 66.
                    if (nOffset == numPackets)
                    {
                        bIsComplete = true;
                    }
                    commsExt.m_taskCurrent.taskState.bComplete = bIsComplete;
                    commsExt.m_taskCurrent.taskState.nProgress = (ushort)(nOffset * 100 / numPackets);
                }
            }

            return transStatus;
        }

        /// <summary>
        /// Builds a PT_ACK answering a received packet. The command, fragment count and DIT length
        /// are echoed from the received header, the destination comes from the request that was
        /// sent, and no payload is carried. SizeMax is capped at 256, so 1000 remaining gives 256
        /// and 200 gives 200.
        /// </summary>
        private byte[] AssemblePacketACK(PACKET_CONFIG packetTx, PACKET packetRx, uint nRemainingData = 0)
        {
            PACKET_CONFIG packetConfig = new PACKET_CONFIG();

            packetConfig.PacketType = OSAProtocol.PACKET_TYPE.PT_ACK;
            packetConfig.command = packetRx.Header.DIT_Command;
            packetConfig.destinationAddress = packetTx.destinationAddress;
            packetConfig.FragCount = packetRx.Header.FragCount;
            packetConfig.SizeMax = (nRemainingData > 255)? 256: nRemainingData;
            packetConfig.DITLength = packetRx.Header.DITLength;
            packetConfig.Data = new byte[0];
            return AssemblePacket(packetConfig);
        }

        /// <summary>
        /// Produces the wire frame: 36 header bytes, the payload, ETX, then a two-byte CRC-16 CCITT
        /// over everything before it. A null Data is treated as an empty payload.
        /// </summary>
        private byte[] AssemblePacket(PACKET_CONFIG packetConfig)
        {
            Byte[] data;
            Byte[] crc = new byte[2];
            data = (packetConfig.Data == null) ? new Byte[0] : packetConfig.Data;

            PACKET packet = new PACKET();

            packet.Header.SOP = STX;
            packet.Header.version = OSAProtocol.PACKET_VERSION;

            // Set packet lenght
            switch (packetConfig.PacketType)
            {
                case OSAProtocol.PACKET_TYPE.PT_CMD:
                case OSAProtocol.PACKET_TYPE.PT_SET:
                case OSAProtocol.PACKET_TYPE.PT_SET_FRAG:
                case OSAProtocol.PACKET_TYPE.PT_RSP:
                    {
                        // Payload-carrying types count header, payload and ETX, e.g. 36 + 256 + 1
                        // = 293. The two CRC bytes are left out, which is why VerifyPacket finds
                        // ETX at PacketLength-1.
                        packet.Header.PacketLength = (ushort)((data.Length + OSAProtocol.PACKET_HEADER_SIZE + 1));
                        break;
                    }
                
                case OSAProtocol.PACKET_TYPE.PT_GET:
                case OSAProtocol.PACKET_TYPE.PT_GET_FRAG:
                case OSAProtocol.PACKET_TYPE.PT_ACK:
                case OSAProtocol.PACKET_TYPE.PT_NAK:
                case OSAProtocol.PACKET_TYPE.PT_GLB_ACK:
                case OSAProtocol.PACKET_TYPE.PT_GLB_GET:
                    {
                        // These types are sized as header plus ETX: 36 + 1 = 37.
                        packet.Header.PacketLength = (ushort)(OSAProtocol.PACKET_HEADER_SIZE + 1);                        
                        break;                    
                    }
                
                case OSAProtocol.PACKET_TYPE.PT_GLB:
                case OSAProtocol.PACKET_TYPE.PT_BCT:
                case OSAProtocol.PACKET_TYPE.PT_RS:
                case OSAProtocol.PACKET_TYPE.PT_GLB_RSP:
                    {
                        // These types, and any value without a case, leave PacketLength at its
                        // default of 0.
                        break;
                    }
                default:
                    break;
            }
            
            packet.Header.PacketType = (byte)packetConfig.PacketType;
            packet.Header.ID = packetConfig.ID;
            packet.Header.DestinationAddress = packetConfig.destinationAddress;
            // Every frame names the static PCSerialNumber as its source.
            packet.Header.SourceAddress = OSAProtocol.PCSerialNumber;
            packet.Header.FragCount = packetConfig.FragCount;
            packet.Header.DIT_Command = packetConfig.command;
            packet.Header.DITLength = packetConfig.DITLength;
            packet.Header.HMAC[0] = 0;   // future use
            packet.Header.HMAC[1] = 0;   // future use

            packet.Header.FutureUse = 0; //this is a 16 bit reserved parameter(MainAndSubCommand = FutureUse) future use 

            // The header bytes go first, so SOP sits at index 0 of the frame, where VerifyPacket
            // reads it.
            packet.Data.InsertRange(0, packet.Header.GetClassData());

            if (data.Length != 0)
            {
                packet.Data.AddRange(data);
            }

            packet.Data.Add(OSAProtocol.ETX);

            // The CRC is computed after ETX is added, so it covers header, payload and ETX; a
            // payload frame ends up PacketLength + 2 bytes long.
            crc = OSCommsCRC.Calculate(packet.Data, OSCommsCRC.Type.CRC_16_CCITT).ToArray();

            packet.Data.AddRange(crc);

            return packet.Data.ToArray();
        }

        /// <summary>
        /// Fills a new T from data by walking its public properties in the order reflection returns
        /// them and reading each one from the running offset, in the machine's byte order.
        /// Properties of other types, including arrays and bool, are skipped without moving the
        /// offset, so the byte layout must follow the property order with those types left out.
        /// Reading past the end of data throws.
        /// </summary>
        public static T ProcessPacket<T>(Byte[] data, uint startOffSet = 0) where T : new()
        {
            T outClass = new T();

            int offset = (int)startOffSet;

            try
            {
                PropertyInfo[] objProperties = outClass.GetType().GetProperties();

                for (int i = 0; i < objProperties.Length; i++)
                {
                    if (objProperties[i].PropertyType.IsValueType == true)
                    {
                        // The offset moves by the field width: 1 for byte and sbyte, 2 for ushort
                        // and short, 4 for uint and float.
                        if (objProperties[i].PropertyType == typeof(byte))
                        {
                            outClass.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name)
                                .SetValue(outClass, data[offset], null);

                            offset += 1;
                        }

                        if (objProperties[i].PropertyType == typeof(sbyte))
                        {
                            outClass.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name)
                                .SetValue(outClass, (sbyte)data[offset], null);

                            offset += 1;
                        }

                        if (objProperties[i].PropertyType == typeof(ushort))
                        {
                            outClass.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name)
                                .SetValue(outClass, BitConverter.ToUInt16(data, offset), null);

                            offset += 2;
                        }

                        if (objProperties[i].PropertyType == typeof(uint))
                        {
                            outClass.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name)
                                .SetValue(outClass, BitConverter.ToUInt32(data, offset), null);

                            offset += 4;
                        }

                        if (objProperties[i].PropertyType == typeof(Int16))
                        {
                            outClass.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name)
                                .SetValue(outClass, BitConverter.ToInt16(data, offset), null);

                            offset += 2;
                        }

                        if (objProperties[i].PropertyType == typeof(float))
                        {
                            outClass.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name)
                                .SetValue(outClass, BitConverter.ToSingle(data, offset), null);

                            offset += 4;
                        }
                    }
                }
            }
            catch (Exception exceptionErr)
            {
                throw exceptionErr;
            }

            return outClass;
        }

        /// <summary>
        /// Assigns boolData to the public bool properties of a new T in reflection order, one
        /// element each, skipping other properties. It stops once every element is used, so
        /// leftover properties stay false, and elements beyond the last bool property are ignored.
        /// An empty array throws when the first bool property is reached, because the stop check
        /// runs after the assignment.
        /// </summary>
        internal static T ProcessPacketBool<T>(Boolean[] boolData) where T : new()
        {
            T outClass = new T();
            int count = 0;

            try
            {
                PropertyInfo[] objProperties = outClass.GetType().GetProperties();

                for (int i = 0; i < objProperties.Length; i++)
                {
                    if (objProperties[i].PropertyType.IsValueType == true)
                    {
                        if (objProperties[i].PropertyType == typeof(bool))
                        {
                            outClass.GetType().GetProperties().FirstOrDefault(x => x.Name == objProperties[i].Name)
                                .SetValue(outClass, boolData[count], null);

                            count += 1;
                        }
                    }
                    if (count == boolData.Length)
                    {
                        break;
                    }
                }
            }
            catch (Exception exceptionErr)
            {
                throw exceptionErr;
            }

            return outClass;
        }

        /// <summary>
        /// Cuts the payload out of a raw frame by dropping the 36-byte header and the last three
        /// bytes (ETX and two CRC bytes): a 295-byte frame yields 256 bytes. Frames of 39 bytes or
        /// fewer give an empty array.
        /// </summary>
        internal static Byte[] GetPayload(byte[] _byteData)
        {
            Byte[] payload = new byte[0];

            if (_byteData.Length > (OSAProtocol.PACKET_HEADER_SIZE + 3))
            {
                payload = new byte[_byteData.Length - 3 - OSAProtocol.PACKET_HEADER_SIZE];
                Array.Copy(_byteData, OSAProtocol.PACKET_HEADER_SIZE, payload, 0, (_byteData.Length - 3 - OSAProtocol.PACKET_HEADER_SIZE));
            }
            return payload;
        }
        
        /// <summary>
        /// Four bytes: MainAndSubCommand in machine byte order, then FutureUse, then RoutingID.
        /// GetCommand_U32 reads them back as one uint, so on a little-endian machine
        /// MainAndSubCommand 0x1234 with RoutingID 3 gives 0x03001234.
        /// </summary>
        internal class COMMAND
        {
            public UInt16 MainAndSubCommand{get;set;}
            public Byte FutureUse{get;set;}
            public Byte RoutingID{get;set;}
            public List<byte>GetClassData()
            {
                List<byte> data = new List<byte>();

                data.AddRange(BitConverter.GetBytes(MainAndSubCommand));
                data.Add(FutureUse);
                data.Add(RoutingID);
                
                return (data);
            }

            public UInt32 GetCommand_U32()
            {
                return (BitConverter.ToUInt32( GetClassData().ToArray(), 0));
            }
        }

        /// <summary>
        /// Data holds the whole frame including the header bytes, not just the payload;
        /// AssemblePacket builds it that way and VerifyPacket indexes it from the frame start.
        /// </summary>
        public class PACKET
        {
            public PROTOCOL_HEADER Header{get;set;}
            public List<byte> Data { get; set; }
            public PACKET()
            {
                Header = new PROTOCOL_HEADER();
                Data = new List<byte>();
            }
        }

        /// <summary>
        /// Input to AssemblePacket. The sending methods first put the payload in Data and then
        /// replace it with the assembled frame, so what Data holds depends on where in those
        /// methods it is read.
        /// </summary>
        internal class PACKET_CONFIG
        {
            public OSAProtocol.PACKET_TYPE PacketType{get;set;}
            public UInt32 command { get; set; }
            public byte ID{get;set;}
            public UInt32 destinationAddress{get;set;}
            public uint FragCount { get; set; }
            public uint DITLength{get;set;}
            public Byte[] Data{get;set;}
            public uint SizeMax { get; set; }
            
        }

        // Note: Do not rearrange the elements in this class.
        public class PROTOCOL_HEADER
        {
            public Byte SOP{get;set;}
            public Byte version{get;set;}
            public UInt16 PacketLength{get;set;}
            public byte PacketType{get;set;}
            public byte ID{get;set;}
            public UInt16 FutureUse{get;set;}
            public UInt32 DestinationAddress{get;set;}
            public UInt32 SourceAddress{get;set;}
            public UInt32 FragCount{get;set;}
            public UInt32 DIT_Command{get;set;}
            public UInt32 DITLength{get;set;}
            /// <summary>
            /// HMAC is an array, so ProcessPacket skips it and Set leaves both entries at the
            /// constructor's zeros; GetClassData still writes them as eight bytes.
            /// </summary>
            public UInt32[]HMAC { get; set; }
            /// <summary>
            /// Parses a header from the start of data through ProcessPacket, which relies on the
            /// property order matching the wire order.
            /// </summary>
            internal static PROTOCOL_HEADER Set(byte[] data)
            {
                return(ProcessPacket<PROTOCOL_HEADER>(data, 0));
            }

            public PROTOCOL_HEADER()
            {
                HMAC = new uint[2];
            }

            /// <summary>
            /// Writes the fields in declaration order, multi-byte values in machine byte order, 36
            /// bytes in all, matching PACKET_HEADER_SIZE.
            /// </summary>
            internal List<byte> GetClassData()
            {
                List<Byte> data = new List<byte>()
                    {
                        this.SOP, 
                        this.version
                    };

                data.AddRange(BitConverter.GetBytes(this.PacketLength));

                data.Add(PacketType);
                data.Add(ID);

                data.AddRange(BitConverter.GetBytes(this.FutureUse));
                data.AddRange(BitConverter.GetBytes(this.DestinationAddress));

                data.AddRange(BitConverter.GetBytes(this.SourceAddress));
                data.AddRange(BitConverter.GetBytes(this.FragCount));
                data.AddRange(BitConverter.GetBytes(this.DIT_Command));
                data.AddRange(BitConverter.GetBytes(this.DITLength));
                data.AddRange(BitConverter.GetBytes(this.HMAC[0]));
                data.AddRange(BitConverter.GetBytes(this.HMAC[1]));

                return (data);
            }
        }

        /// <summary>
        /// The caller's description of a transfer. Transmit honours retryCount while ReadFrag and
        /// WriteFrag use a fixed five; size is the byte count ReadFrag reads and the DIT length
        /// Transmit sends.
        /// </summary>
        internal class TRANSMIT_CONFIG
        {
            public OSAProtocol.REQUEST requestType { get; set; }
            public uint retryCount { get; set; }
            public uint timeOut { get; set; }
            public uint destinationAddress { get; set; }
            public uint DITAddress_Command { get; set; }
            public Byte[] Data { get; set; }
            public uint size { get; set; }
            public uint SizeMax { get; set; }
         
        }
       
        public class APPPROTECTION_IO_STATUS
        {
            /// <summary>
            /// Reads eight bytes at startOffset as one 64-bit value and expands it to bools 16 bits
            /// at a time, lowest word first, then maps them onto the bool properties through
            /// ProcessPacketBool. The result is a new object and this instance is left unchanged.
            /// startOffset moves past the eight bytes so the caller can parse the next field.
            /// </summary>
            internal APPPROTECTION_IO_STATUS Set(Byte[] data, ref UInt16 startOffset)
            {
                UInt64 DataBytes = BitConverter.ToUInt64(data, startOffset);
                List<bool> boolList = new List<bool>();
                            

                boolList.AddRange( Common.ConvertToBool((UInt16)(DataBytes)).ToList());
                boolList.AddRange( Common.ConvertToBool((UInt16)(DataBytes >> 16)).ToList());
                boolList.AddRange( Common.ConvertToBool((UInt16)(DataBytes >> 32)).ToList());
                boolList.AddRange(Common.ConvertToBool((UInt16)(DataBytes >> 48)).ToList());

                   startOffset += APPPROTECTION_IO_STATUS.size;

                return(ProcessPacketBool<APPPROTECTION_IO_STATUS>(boolList.ToArray()));
            }

            /// <summary>
            /// Property order is the bit order: the first bool property takes the first converted
            /// bit, the next property the next bit, and so on.
            /// </summary>
            public bool K1STATUS { get; private set;}
            public bool K2STATUS { get; private set;}
            public bool K3STATUS { get; private set;}
            public bool K4STATUS { get; private set;}
            public bool K5STATUS { get; private set; }

            public bool OUTPUT_CIRCUIT_BREAKER_OPEN { get; private set; }
            public bool OUTPUT_CIRCUIT_BREAKER_CLOSE { get; private set; }

            public bool OUTPUT_DIRECTION_SW_FORWARD { get; private set; }
            public bool OUTPUT_DIRECTION_SW_REVERSE { get; private set; }

            public bool OUTPUT_ISOLATOR_OPEN { get; private set; }
            public bool OUTPUT_ISOLATOR_CLOSE { get; private set; }

            public bool INPUT_CIRCUIT_BREAKER_FEEDBACK_OPEN { get; private set; }
            public bool INPUT_CIRCUIT_BREAKER_FEEDBACK_CLOSE { get; private set; }

            public bool INPUT_DIRECTION_SW_FEEDBACK_FORWARD { get; private set; }
            public bool INPUT_DIRECTION_SW_FEEDBACK_REVERSE { get; private set; }

            public bool INPUT_ISOLATOR_FEEDBACK_OPEN { get; private set; }
            public bool INPUT_ISOLATOR_FEEDBACK_CLOSE { get; private set; }

            public bool ExtInput1 { get; private set; }
            public bool ExtInput2 { get; private set; }
            public bool ExtInput3 { get; private set; }
            public bool ExtInput4 { get; private set; }
            public bool ExtInput5 { get; private set; }
            public bool ExtInput6 { get; private set; }
            public bool ExtInput7 { get; private set; }
            public bool ExtInput8 { get; private set; }
            public bool ExtInput9 { get; private set; }
            public bool ExtInput10 { get; private set; }
            public bool ExtInput11 { get; private set; }
            public bool ExtInput12 { get; private set; }

            public bool ExtOutput1 { get; private set; }
            public bool ExtOutput2 { get; private set; }
            public bool ExtOutput3 { get; private set; }
            public bool ExtOutput4 { get; private set; }
            public bool ExtOutput5 { get; private set; }
            public bool ExtOutput6 { get; private set; }
            public bool ExtOutput7 { get; private set; }
            public bool ExtOutput8 { get; private set; }
            public bool ExtOutput9 { get; private set; }
            public bool ExtOutput10 { get; private set; }
            public bool ExtOutput11 { get; private set; }
            public bool ExtOutput12 { get; private set; }

            /// <summary>
            /// The width Set reads with ToUInt64 and adds to startOffset.
            /// </summary>
            public static UInt16 size = 8; //bytes to make up Digital Inputs IO
        }
    }
}
