/*
 * Computes checksums over byte lists: Calculate picks a CRC-16 or a CRC-32 routine and returns the
 * checksum as a byte list. The CRC-16 builds a 256-entry table once, in its static constructor,
 * while the CRC-32 rebuilds a 16-entry nibble table on every call.
 */
namespace SMS500Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class OSCommsCRC
    {
        public static void Init()
        {
        }

        public enum Type : int
        {
            CRC_16_CCITT = 0,
            CRC_32       = 1,
        }

        /// <summary>
        /// Does the calculation to add the specified CRC to the list of data
        /// </summary>
        /// <param name="data">Byte data to calculate the CRC on</param>
        /// <param name="type">CRC to use</param>
        /// <returns>Byte data for the calculated CRC</returns>
        public static List<byte> Calculate(List<byte> data, Type type)
        {
            List<byte> CRCBytes = new List<byte>();

            // An unknown type leaves the list empty. CRC_16_CCITT adds two bytes, CRC_32 four.
            switch (type)
            {
                case Type.CRC_16_CCITT:
                    // BitConverter writes the ushort in the host's byte order, so on a
                    // little-endian machine 0x29B1 becomes 0xB1, 0x29.
                    CRCBytes.AddRange(CRC_16_CCITT.Compute(data.ToArray()));
                    break;
                case Type.CRC_32:
                    // A seed of 0 is passed and no final XOR is applied, so empty data yields 0,
                    // which is four zero bytes.
                    uint i = CRC32.Compute(data.ToArray(), 0xEDB88320, 0);
                    CRCBytes.AddRange(BitConverter.GetBytes(i));
                    break;

            }

            return CRCBytes;
        }

        /// <summary>
        /// Table-driven MSB-first CRC-16 with polynomial 0x1021, seed 0xFFFF and no final
        /// XOR. The input "123456789" gives 0x29B1, and empty input returns 0xFFFF.
        /// </summary>
        public class CRC_16_CCITT
        {
            private const ushort poly = 0x1021;
            /// <summary>
            /// The static constructor fills this table, and the runtime runs that constructor
            /// before Compute first reads it.
            /// </summary>
            private static ushort[] table = new ushort[256];
            private static ushort seedValue = 0xFFFF;
            private static ushort ComputeChecksum(byte[] bytes)
            {
                ushort crc = seedValue;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // The table index is the register's high byte XORed with the next input byte;
                    // shifting left 8 and casting to ushort drops that high byte before the table
                    // value is mixed in.
                    crc = (ushort)(table[((crc >> 8) ^ bytes[i]) & 0xff] ^ (crc << 8));
                }
                return crc;
            }
            public static byte[] Compute(byte[] bytes)
            {
                return BitConverter.GetBytes(ComputeChecksum(bytes));
            }
            static CRC_16_CCITT()
            {
                ushort temp, a;
                for (int i = 0; i < table.Length; ++i)
                {
                    temp = 0;
                    // Entry i is the CRC of byte i fed through a zeroed register: for i=1, bit 15
                    // is set only on the eighth step, giving 0x1021.
                    a = (ushort)(i << 8);
                    for (int j = 0; j < 8; ++j)
                    {
                        if (((temp ^ a) & 0x8000) != 0)
                        {
                            temp = (ushort)((temp << 1) ^ poly);
                        }
                        else
                        {
                            temp <<= 1;
                        }
                        a <<= 1;
                    }
                    table[i] = temp;
                }
            }
        }

        private static class CRC32
        {
            public static uint Compute(byte[] pData, uint polynom = 0xEDB88320, uint crc = 0)
            {
                uint nBytes = (uint)pData.Length;

                // Entry j is j shifted right four times, with the polynomial XORed in whenever a 1
                // bit falls out: j=8 shifts out three zeros and then a one, so crctable[8] =
                // 0xEDB88320.
                uint[] crctable = new uint[16];

                for (int j = 15; j >= 0; j--)
                {
                    uint csr = (uint)j;
                    for (uint i = 4; i > 0; i--)
                    {
                        uint ft_csr_tmp = csr & 1;
                        csr >>= 1;
                        if (ft_csr_tmp > 0)
                        {
                            csr ^= polynom;
                        }
                    }
                    crctable[j] = csr;
                }
                int index = 0;
                while (nBytes-- > 0)
                {
                    // Each byte is consumed as two 4-bit steps, low nibble first, and each step
                    // shifts the register right 4 bits and XORs in the entry for the bits that
                    // fell out.
                    crc ^= pData[index++];
                    crc = crctable[(crc & 15)] ^ (crc >> 4);
                    crc = crctable[(crc & 15)] ^ (crc >> 4);

                }

                return crc;
            }

            public static uint reverse(uint x)
            {
                // Swaps adjacent bits, then bit pairs, nibbles and bytes, and the return swaps the
                // halves, mirroring all 32 bits: reverse(1) = 0x80000000.
                x = ((x & 0xaaaaaaaa) >> 1) | ((x & 0x55555555) << 1);
                x = ((x & 0xcccccccc) >> 2) | ((x & 0x33333333) << 2);
                x = ((x & 0xf0f0f0f0) >> 4) | ((x & 0x0f0f0f0f) << 4);
                x = ((x & 0xff00ff00) >> 8) | ((x & 0x00ff00ff) << 8);
                return (x >> 16) | (x << 16);
            }
        }

    }
}
