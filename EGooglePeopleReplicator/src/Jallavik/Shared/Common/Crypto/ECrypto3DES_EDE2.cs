/*
 * Implements two-key triple DES in encrypt-decrypt-encrypt form on one 8-byte block. The first DES
 * instance is keyed from the first 8 key bytes and runs with direction m_dir; the second is keyed
 * from the remaining bytes and runs in the opposite direction. ProcessAndXorBlock loads the block
 * as two big-endian words, applies the initial permutation, runs the three DES stages, applies the
 * final permutation and stores the halves, optionally XORed with a second block.
 */
namespace Jallavik.Shared.Common.Crypto
{
    internal class ECrypto3DES_EDE2
    {
        private ECryptoDES m_des1 = new ECryptoDES();

        private ECryptoDES m_des2 = new ECryptoDES();

        /// <summary>
        /// Must be set before UncheckedSetKey, because both key schedules take their direction from
        /// it.
        /// </summary>
        public CipherDir m_dir;

        private byte CRYPTOPP_GET_BYTE_AS_BYTE(uint x, int y)
        {
            // Extracts byte y of x, where y = 0 is the lowest byte; for 0x01020304 and y = 3 the
            // result is 0x01.
            return (byte)(x >> 8 * y);
        }

        private CipherDir ReverseCipherDir(CipherDir dir)
        {
            // Any value other than ENCRYPTION maps to ENCRYPTION.
            if (dir != CipherDir.ENCRYPTION)
            {
                return CipherDir.ENCRYPTION;
            }

            return CipherDir.DECRYPTION;
        }

        private uint GetUint(byte by1, byte by2, byte by3, byte by4)
        {
            // Big-endian: the bytes 0x01, 0x02, 0x03, 0x04 give 0x01020304.
            return ((uint)by1 << 24) + ((uint)by2 << 16) + ((uint)by3 << 8) + by4;
        }

        /// <summary>
        /// Writes the word big-endian and XORs each byte with the matching xor byte, so the caller
        /// combines the result with another block in the same pass.
        /// </summary>
        private void PutUint(ref byte by0, ref byte by1, ref byte by2, ref byte by3, byte byxor0, byte byxor1, byte byxor2, byte byxor3, uint uivalue)
        {
            by0 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 3);
            by1 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2);
            by2 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1);
            by3 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0);
            by0 = (byte)(by0 ^ byxor0);
            by1 = (byte)(by1 ^ byxor1);
            by2 = (byte)(by2 ^ byxor2);
            by3 = (byte)(by3 ^ byxor3);
        }

        private void PutUint(ref byte by0, ref byte by1, ref byte by2, ref byte by3, uint uivalue)
        {
            by0 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 3);
            by1 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2);
            by2 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1);
            by3 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0);
        }

        /// <summary>
        /// Carries out the DES initial permutation on the two halves with rotations and masked
        /// swaps: each mask selects the bits that trade places between left and right. FPERM
        /// applies the same steps in reverse order with opposite rotations, undoing this
        /// permutation.
        /// </summary>
        private void IPERM(ref uint left, ref uint right)
        {
            right = ECryptoDES.rotlFixed(right, 4u);
            uint num = (left ^ right) & 0xF0F0F0F0u;
            left = left ^ num;
            right = ECryptoDES.rotrFixed(right ^ num, 20u);
            num = (left ^ right) & 0xFFFF0000u;
            left = left ^ num;
            right = ECryptoDES.rotrFixed(right ^ num, 18u);
            num = (left ^ right) & 0x33333333u;
            left = left ^ num;
            right = ECryptoDES.rotrFixed(right ^ num, 6u);
            num = (left ^ right) & 0xFF00FFu;
            left = left ^ num;
            right = ECryptoDES.rotlFixed(right ^ num, 9u);
            num = (left ^ right) & 0xAAAAAAAAu;
            left = ECryptoDES.rotlFixed(left ^ num, 1u);
            right = right ^ num;
        }

        private void FPERM(ref uint left, ref uint right)
        {
            right = ECryptoDES.rotrFixed(right, 1u);
            uint num = (left ^ right) & 0xAAAAAAAAu;
            right = right ^ num;
            left = ECryptoDES.rotrFixed(left ^ num, 9u);
            num = (left ^ right) & 0xFF00FFu;
            right = right ^ num;
            left = ECryptoDES.rotlFixed(left ^ num, 6u);
            num = (left ^ right) & 0x33333333u;
            right = right ^ num;
            left = ECryptoDES.rotlFixed(left ^ num, 18u);
            num = (left ^ right) & 0xFFFF0000u;
            right = right ^ num;
            left = ECryptoDES.rotlFixed(left ^ num, 20u);
            num = (left ^ right) & 0xF0F0F0F0u;
            right = right ^ num;
            left = ECryptoDES.rotrFixed(left ^ num, 4u);
        }

        /// <summary>
        /// userKey needs at least 8 bytes; with fewer, the array length is negative and the
        /// allocation throws. For a 16-byte key, bytes 8 to 15 key the second DES instance.
        /// </summary>
        public void UncheckedSetKey(byte[] userKey)
        {
            m_des1.RawSetKey(m_dir, userKey);
            byte[] array = new byte[userKey.Length - 8];
            for (int i = 0; i < userKey.Length - 8; i++)
            {
                array[i] = userKey[i + 8];
            }

            m_des2.RawSetKey(ReverseCipherDir(m_dir), array);
        }

        /// <summary>
        /// inBlock, outBlock and any xorBlock must each hold at least 8 bytes. outBlock is written
        /// element by element, so the caller's array receives the result.
        /// </summary>
        public void ProcessAndXorBlock(byte[] inBlock, byte[] xorBlock, ref byte[] outBlock)
        {
            uint left = GetUint(inBlock[0], inBlock[1], inBlock[2], inBlock[3]);
            uint right = GetUint(inBlock[4], inBlock[5], inBlock[6], inBlock[7]);
            IPERM(ref left, ref right);
            m_des1.RawProcessBlock(ref left, ref right);
            // The halves are passed in swapped order to the middle stage.
            m_des2.RawProcessBlock(ref right, ref left);
            m_des1.RawProcessBlock(ref left, ref right);
            FPERM(ref left, ref right);
            if (xorBlock == null)
            {
                // Right is stored before left, which puts the two halves back in output order
                // after the final permutation.
                PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], right);
                PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], left);
                return;
            }

            PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], xorBlock[0], xorBlock[1], xorBlock[2], xorBlock[3], right);
            PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], xorBlock[4], xorBlock[5], xorBlock[6], xorBlock[7], left);
        }
    }
}
