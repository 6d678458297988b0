using System;


namespace Jallavik.Shared.Common.Crypto
{
  /// <summary>
  /// Single DES after FIPS 46-3: the key schedule and the sixteen rounds. The caller does the
  /// initial and final permutations; the halves it hands in are those of the initial permutation,
  /// each rotated left by one bit, as IPERM leaves them.
  /// </summary>
  internal class ECryptoDES
  {
    #region tables of the standard (bit 1 is the most significant bit)
    private static readonly byte[] PC1 = {
      57, 49, 41, 33, 25, 17,  9,  1, 58, 50, 42, 34, 26, 18,
      10,  2, 59, 51, 43, 35, 27, 19, 11,  3, 60, 52, 44, 36,
      63, 55, 47, 39, 31, 23, 15,  7, 62, 54, 46, 38, 30, 22,
      14,  6, 61, 53, 45, 37, 29, 21, 13,  5, 28, 20, 12,  4 };

    private static readonly byte[] PC2 = {
      14, 17, 11, 24,  1,  5,  3, 28, 15,  6, 21, 10,
      23, 19, 12,  4, 26,  8, 16,  7, 27, 20, 13,  2,
      41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48,
      44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32 };

    private static readonly byte[] Shifts = { 1, 1, 2, 2, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1 };

    private static readonly byte[] E = {
      32,  1,  2,  3,  4,  5,  4,  5,  6,  7,  8,  9,
       8,  9, 10, 11, 12, 13, 12, 13, 14, 15, 16, 17,
      16, 17, 18, 19, 20, 21, 20, 21, 22, 23, 24, 25,
      24, 25, 26, 27, 28, 29, 28, 29, 30, 31, 32,  1 };

    private static readonly byte[] P = {
      16,  7, 20, 21, 29, 12, 28, 17,  1, 15, 23, 26,  5, 18, 31, 10,
       2,  8, 24, 14, 32, 27,  3,  9, 19, 13, 30,  6, 22, 11,  4, 25 };

    // S1 ... S8, each four rows of sixteen
    private static readonly byte[][] S = {
      new byte[] { 14,  4, 13,  1,  2, 15, 11,  8,  3, 10,  6, 12,  5,  9,  0,  7,
                    0, 15,  7,  4, 14,  2, 13,  1, 10,  6, 12, 11,  9,  5,  3,  8,
                    4,  1, 14,  8, 13,  6,  2, 11, 15, 12,  9,  7,  3, 10,  5,  0,
                   15, 12,  8,  2,  4,  9,  1,  7,  5, 11,  3, 14, 10,  0,  6, 13 },
      new byte[] { 15,  1,  8, 14,  6, 11,  3,  4,  9,  7,  2, 13, 12,  0,  5, 10,
                    3, 13,  4,  7, 15,  2,  8, 14, 12,  0,  1, 10,  6,  9, 11,  5,
                    0, 14,  7, 11, 10,  4, 13,  1,  5,  8, 12,  6,  9,  3,  2, 15,
                   13,  8, 10,  1,  3, 15,  4,  2, 11,  6,  7, 12,  0,  5, 14,  9 },
      new byte[] { 10,  0,  9, 14,  6,  3, 15,  5,  1, 13, 12,  7, 11,  4,  2,  8,
                   13,  7,  0,  9,  3,  4,  6, 10,  2,  8,  5, 14, 12, 11, 15,  1,
                   13,  6,  4,  9,  8, 15,  3,  0, 11,  1,  2, 12,  5, 10, 14,  7,
                    1, 10, 13,  0,  6,  9,  8,  7,  4, 15, 14,  3, 11,  5,  2, 12 },
      new byte[] {  7, 13, 14,  3,  0,  6,  9, 10,  1,  2,  8,  5, 11, 12,  4, 15,
                   13,  8, 11,  5,  6, 15,  0,  3,  4,  7,  2, 12,  1, 10, 14,  9,
                   10,  6,  9,  0, 12, 11,  7, 13, 15,  1,  3, 14,  5,  2,  8,  4,
                    3, 15,  0,  6, 10,  1, 13,  8,  9,  4,  5, 11, 12,  7,  2, 14 },
      new byte[] {  2, 12,  4,  1,  7, 10, 11,  6,  8,  5,  3, 15, 13,  0, 14,  9,
                   14, 11,  2, 12,  4,  7, 13,  1,  5,  0, 15, 10,  3,  9,  8,  6,
                    4,  2,  1, 11, 10, 13,  7,  8, 15,  9, 12,  5,  6,  3,  0, 14,
                   11,  8, 12,  7,  1, 14,  2, 13,  6, 15,  0,  9, 10,  4,  5,  3 },
      new byte[] { 12,  1, 10, 15,  9,  2,  6,  8,  0, 13,  3,  4, 14,  7,  5, 11,
                   10, 15,  4,  2,  7, 12,  9,  5,  6,  1, 13, 14,  0, 11,  3,  8,
                    9, 14, 15,  5,  2,  8, 12,  3,  7,  0,  4, 10,  1, 13, 11,  6,
                    4,  3,  2, 12,  9,  5, 15, 10, 11, 14,  1,  7,  6,  0,  8, 13 },
      new byte[] {  4, 11,  2, 14, 15,  0,  8, 13,  3, 12,  9,  7,  5, 10,  6,  1,
                   13,  0, 11,  7,  4,  9,  1, 10, 14,  3,  5, 12,  2, 15,  8,  6,
                    1,  4, 11, 13, 12,  3,  7, 14, 10, 15,  6,  8,  0,  5,  9,  2,
                    6, 11, 13,  8,  1,  4, 10,  7,  9,  5,  0, 15, 14,  2,  3, 12 },
      new byte[] { 13,  2,  8,  4,  6, 15, 11,  1, 10,  9,  3, 14,  5,  0, 12,  7,
                    1, 15, 13,  8, 10,  3,  7,  4, 12,  5,  6, 11,  0, 14,  9,  2,
                    7, 11,  4,  1,  9, 12, 14,  2,  0,  6, 10, 13, 15,  3,  5,  8,
                    2,  1, 14,  7,  4, 10,  8, 13, 15, 12,  9,  0,  3,  5,  6, 11 } };
    #endregion

    // sixteen 48-bit round keys, in the order the direction uses them
    private ulong[] m_k = new ulong[16];

    public static uint rotlFixed(uint x, uint y)
    {
      return (x << (int)y) | (x >> (int)(32 - y));
    }

    public static uint rotrFixed(uint x, uint y)
    {
      return (x >> (int)y) | (x << (int)(32 - y));
    }

    /// <summary>
    /// Picks the bits that table names (1-based, of an input of inBits) into a new number
    /// </summary>
    private static ulong Permute(ulong input, int inBits, byte[] table)
    {
      ulong output = 0;
      foreach (byte bit in table)
        output = (output << 1) | ((input >> (inBits - bit)) & 1);
      return output;
    }

    private static uint Rotl28(uint x, int n)
    {
      return ((x << n) | (x >> (28 - n))) & 0x0FFFFFFF;
    }

    /// <summary>
    ///   Key schedule from the first eight bytes of key; decryption takes the round keys reversed
    /// </summary>
    public void RawSetKey(CipherDir dir, byte[] key)
    {
      ulong k64 = 0;
      for (int i = 0; i < 8; i++)
        k64 = (k64 << 8) | key[i];
      ulong cd = Permute(k64, 64, PC1);
      uint c = (uint)(cd >> 28), d = (uint)(cd & 0x0FFFFFFF);
      for (int round = 0; round < 16; round++)
      {
        c = Rotl28(c, Shifts[round]);
        d = Rotl28(d, Shifts[round]);
        m_k[dir == CipherDir.ENCRYPTION ? round : 15 - round] = Permute(((ulong)c << 28) | d, 56, PC2);
      }
    } // end RawSetKey

    /// <summary>
    /// The cipher function f(R, K): expansion, key, S-boxes, permutation
    /// </summary>
    private static uint F(uint r, ulong k)
    {
      ulong x = Permute(r, 32, E) ^ k;
      ulong sOut = 0;
      for (int i = 0; i < 8; i++)
      {
        int six = (int)(x >> (42 - 6 * i)) & 0x3F;
        int row = ((six >> 4) & 2) | (six & 1);
        int col = (six >> 1) & 0x0F;
        sOut = (sOut << 4) | S[i][row * 16 + col];
      }
      return (uint)Permute(sOut, 32, P);
    }

    /// <summary>
    ///   Sixteen rounds; the halves are not swapped after the last one
    /// </summary>
    public void RawProcessBlock(ref uint left, ref uint right)
    {
      uint l = rotrFixed(left, 1), r = rotrFixed(right, 1);
      for (int round = 0; round < 16; round += 2)
      {
        l ^= F(r, m_k[round]);
        r ^= F(l, m_k[round + 1]);
      }
      left = rotlFixed(l, 1);
      right = rotlFixed(r, 1);
    } // end RawProcessBlock

  } // end class ECryptoDES
} // end namespace
