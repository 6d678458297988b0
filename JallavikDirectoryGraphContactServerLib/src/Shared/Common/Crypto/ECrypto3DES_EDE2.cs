using System;
using System.Security.Cryptography;


namespace Jallavik.Shared.Common.Crypto
{
  class ECrypto3DES_EDE2 
  {
    private ECryptoDES m_des1 = new ECryptoDES();
    private ECryptoDES m_des2 = new ECryptoDES();

    public CipherDir m_dir;

    #region ByteOperations
    /// <summary>
    /// Converts a size_t to a Byte
    /// </summary>
    /// <param name="x">Value to convert</param>
    /// <param name="y">Size for Bit shifting</param>
    /// <returns>Return value</returns>
    byte CRYPTOPP_GET_BYTE_AS_BYTE(uint x, Int32 y)
    {
      return ((Byte)(x >> (8 * y)));
    } // end CRYPTOPP_GET_BYTE_AS_BYTE

    #endregion


    #region private functions

    /// <summary>
    /// Reverses the enum CipherDir
    /// </summary>
    /// <param name="dir">CipherDir.X</param>
    /// <returns>CipherDir.Reversed_X</returns>
    CipherDir ReverseCipherDir(CipherDir dir)
    {
      if (dir == CipherDir.ENCRYPTION) return CipherDir.DECRYPTION;
      else return CipherDir.ENCRYPTION;

    } // end ReverseCipherDir


    /// <summary>
    /// Get uint as 4 Bytes
    /// </summary>
    /// <param name="by1">Byte 1,2,3, or 4</param>
    /// <param name="by2">Byte 1,2,3, or 4</param>
    /// <param name="by3">Byte 1,2,3, or 4</param>
    /// <param name="by4">Byte 1,2,3, or 4</param>
    /// <returns></returns>
    uint GetUint(Byte by1, Byte by2, Byte by3, Byte by4)
    {
      return( ((uint) by1 << 24) + ((uint) by2 << 16) + ((uint) by3 << 8) + (uint) by4);
    } // end GetUint


    void PutUint(ref Byte by0, ref Byte by1, ref Byte by2, ref Byte by3, Byte byxor0, Byte byxor1, Byte byxor2, Byte byxor3, uint uivalue)
    {
      by0 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 3);
      by1 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2);
      by2 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1);
      by3 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0);

      by0 = (Byte) (by0 ^ byxor0);
      by1 = (Byte) (by1 ^ byxor1);
      by2 = (Byte) (by2 ^ byxor2);
      by3 = (Byte) (by3 ^ byxor3);
    } // end PutUint


    void PutUint(ref Byte by0, ref Byte by1, ref Byte by2, ref Byte by3, uint uivalue)
    {
      by0 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 3);
      by1 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2);
      by2 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1);
      by3 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0);
    } // end PutUint


    void IPERM(ref uint left, ref uint right)
    {
      right = ECryptoDES.rotlFixed(right, 4);
      uint work = (left ^ right) & 0xf0f0f0f0;
      left = left ^ work;
      right = ECryptoDES.rotrFixed(right ^ work, 20);
      work = (left ^ right) & 0xffff0000;
      left = left ^ work;
      right = ECryptoDES.rotrFixed(right ^ work, 18);
      work = (left ^ right) & 0x33333333;
      left = left ^ work;
      right = ECryptoDES.rotrFixed(right ^ work, 6);
      work = (left ^ right) & 0x00ff00ff;
      left = left ^ work;
      right = ECryptoDES.rotlFixed(right ^ work, 9);
      work = (left ^ right) & 0xaaaaaaaa;
      left = ECryptoDES.rotlFixed(left ^ work, 1);
      right ^= work;
    } // end IPERM


    void FPERM(ref uint left, ref uint right)
    {
      right = ECryptoDES.rotrFixed(right, 1);
      uint work = (left ^ right) & 0xaaaaaaaa;
      right ^= work;
      left = ECryptoDES.rotrFixed(left ^ work, 9);
      work = (left ^ right) & 0x00ff00ff;
      right ^= work;
      left = ECryptoDES.rotlFixed(left ^ work, 6);
      work = (left ^ right) & 0x33333333;
      right ^= work;
      left = ECryptoDES.rotlFixed(left ^ work, 18);
      work = (left ^ right) & 0xffff0000;
      right ^= work;
      left = ECryptoDES.rotlFixed(left ^ work, 20);
      work = (left ^ right) & 0xf0f0f0f0;
      right ^= work;
      left = ECryptoDES.rotrFixed(left ^ work, 4);
    } // end FPERM


    #endregion private fuynctions

    #region public functions


    /// <summary>
    ///   Change the key of the cipher.
    /// </summary>
    /// <param name="userKey">
    ///   The key for the cipher. Must be 16 bytes in size.
    /// </param>
    public void UncheckedSetKey(byte[] userKey)
    {
      m_des1.RawSetKey(m_dir, userKey);

      byte[] secondKey = new byte[userKey.Length - 8];
      for (Int32 i = 0; i < (userKey.Length - 8); i++)
      {
        secondKey[i] = userKey[i + 8];
      }

      m_des2.RawSetKey(ReverseCipherDir(m_dir), secondKey);
    } // end UncheckedSetKey


    /// <summary>
    ///   Block process, possibility to add and xor on output
    /// </summary>
    /// <param name="inBlock">
    ///   The block to process en- or decrypt
    /// </param>
    /// <param name="xorBlock">
    ///   The block to XOR (may be null)
    /// </param>
    /// <param name="outBlock">
    ///   En- or decrypted output
    /// </param>
    public void ProcessAndXorBlock(byte[] inBlock, byte[] xorBlock, ref byte[] outBlock)
    {
      uint left, right;
      left = GetUint(inBlock[0], inBlock[1], inBlock[2], inBlock[3]);
      right = GetUint(inBlock[4], inBlock[5], inBlock[6], inBlock[7]);

      IPERM(ref left, ref right);
      m_des1.RawProcessBlock(ref left, ref right);
      m_des2.RawProcessBlock(ref right, ref left);
      m_des1.RawProcessBlock(ref left, ref right);
      FPERM(ref left, ref right);

      if (xorBlock == null)
      {
        PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], right);
        PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], left);
      }
      else
      {
        PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], xorBlock[0], xorBlock[1], xorBlock[2], xorBlock[3], right);
        PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], xorBlock[4], xorBlock[5], xorBlock[6], xorBlock[7], left);
      }
    } // end ProcessAndXorBlock
    #endregion // public functions

  } // end class ECrypto3DES_EDE2
} // end namespace
