using System;
using System.Security.Cryptography;

namespace Jallavik.Shared.Common.Crypto
{
  /// <summary>
  /// Helper routines for the Des EDE2 Engine in C#
  /// </summary>
  internal class ECryptoHelper
  {
    #region static methods

    /// <summary>
    /// Mash(): hash a variable-length string into a constant-length
    /// fingerprint
    /// </summary>
    /// <param name="byin">input array</param>
    /// <param name="byout">output array with filled hash value</param>
    /// <param name="iterations">number of hash iterations</param>
    public static void Mash(byte[] byin, ref byte[] byout, int iterations)
    {
      if (BytePrecision(byout.Length) > 2)
        throw new Exception("Mash: output legnth too large");

      // Mash the input string down to the size of a SHA-1 digest
      int shalen = 20;
      int n = RoundUpToMultipleOf(byout.Length, shalen);
      byte[] k = new byte[n];
      byte[] m = new byte[n * 5];
      byte[] key = new byte[n];
      using SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();

      // i indicates the roll of dci* (see below)
      for (int i = 0; i < byout.Length; i += shalen)
      {
        // c contains the count of the hashes which have been produced so far 
        m[0] = (byte)(i >> 8);
        m[1] = (byte)i;

        // dci0 = SHA1(c || s) (shifted to the start of the key).
        for (int j = 0; j < byin.Length; j++)
          m[j + 2] = byin[j];
        byte[] mash = sha.ComputeHash(m, 0, 2 + byin.Length);

        for (int j = 0; j < mash.Length; j++)
          key[i + j] = mash[j];
      }

      // Iterate the rest of the hash, until all entropy is exhausted
      while (iterations-- > 1)
      {
        k = CopyBytes(key, 0, n);
        for (int i = 0; i < n; i += shalen)
        {
          // c contains the count of the hashes which have been produced so far 
          m[0] = (byte)(i >> 8);
          m[1] = (byte)i;

          // dci0 = SHA1(c || s) (shifted to the start of the key).
          for (int j = 0; j < k.Length; j++)
            m[j + 2] = k[j];
          byte[] mash = sha.ComputeHash(m, 0, 2 + k.Length);

          for (int j = 0; j < mash.Length; j++)
            key[i + j] = mash[j];
        }
      }

      // s[:n] is the n-byte sequence of pseudo-random key bits.
      for (int j = 0; j < byout.Length; j++)
        byout[j] = key[j];
    } // end Mash


    /// <summary>
    /// Get byte precision
    /// </summary>
    /// <param name="ival">input</param>
    /// <returns>byte precision</returns>
    public static uint BytePrecision(int ival)
    {
      if (ival == 0)
        return 0;

      // rounding up to next 8
      uint l = 0;
      uint h = 32;
      while (h - l > 8)
      {
        uint t = (l + h) >> 1;
        if (ival >> (Byte)t != 0)
          l = t;
        else
          h = t;
      }
      return h >> 3;
    } // end BytePrecision


    /// <summary>
    /// is num a power of 2?
    /// </summary>
    /// <param name="num">input</param>
    /// <returns>True if 2^n, otherwise False</returns>
    public static bool IsPowerOf2(int num)
    {
      return num > 0 && ((num & (num - 1)) == 0);
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="a">input</param>
    /// <param name="b">input</param>
    /// <returns>a mod 2^n, swift modulo</returns>
    public static int ModPowerOf2(Int32 a, Int32 b)
    {
      return a & (b - 1);
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="n">input</param>
    /// <param name="m">input</param>
    /// <returns>n rounded down to next integer multiple of m</returns>
    public static int RoundDownToMultipleOf(int n, int m)
    {
      if (IsPowerOf2(m))
        return n - ModPowerOf2(n, m);
      else
        return n - (n % m);
    }


    /// <summary>
    /// 
    /// </summary>
    /// <param name="n">input</param>
    /// <param name="m">input</param>
    /// <returns>n rounded up to next integer multiple of m</returns>
    public static  int RoundUpToMultipleOf(int n, int m)
    {
      if (n + m - 1 < n)
        throw new Exception("RoundUpToMultipleOf: integer overflow");
      return RoundDownToMultipleOf(n + m - 1, m);
    }


    public static int StaticGetValidKeyLength(int n)
    {
      if (n < 0)
        return 0;
      return n;
    }


    /// <summary>
    /// Generate key and initialization vector (IV)
    /// </summary>
    /// <param name="passphrase">input</param>
    /// <param name="salt">input</param>
    /// <param name="key">generated key</param>
    /// <param name="IV">determined initialization vector (IV)</param>
    public static void GenerateKeyIV(byte[] passphrase, byte[] salt,
      ref byte[] key, ref byte[] IV)
    {
      // derive key and initialization vector 
      // fill an array with user input passphrase and salt
      byte[] sbIn = new byte[passphrase.Length + salt.Length];
      for (int i = 0; i < passphrase.Length; i++)
        sbIn[i] = passphrase[i];
      for (int i = 0; i < salt.Length; i++)
        sbIn[i + passphrase.Length] = salt[i];

      byte[] byKeyIV = new byte[24];
      Mash(sbIn, ref byKeyIV, 200);
      for (int i = 0; i < 16; i++)
        key[i] = byKeyIV[i];

      // fill IV (second half of cipher array)
      for (int i = 0; i < 8; i++)
        IV[i] = byKeyIV[i + 16];
    } // end GenerateKeyIV


    /// <summary>
    /// SHA-1 hash calculation
    /// </summary>
    /// <param name="byIn"></param>
    /// <param name="byOut"></param>
    public static void DefaultHash(byte[] byIn, ref byte[] byOut)
    {
      using SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
      byOut = sha.ComputeHash(byIn, 0, byIn.Length);
    } // end DefaultHash


    /// <summary>
    /// Helper routine: convert bytes to hex string
    /// </summary>
    /// <returns></returns>
    public static string DataToHex(byte[] bytes)
    {
      string result = "";
      for (int i = 0; i < bytes.Length; i++)
        result += bytes[i].ToString("X2");
      return result;
    } // end DataToHex


    /// <summary>
    /// Helper routine: convert hex string to bytes
    /// </summary>
    public static byte[] HexToData(string hexString)
    {
      if (hexString == null)
        return null;
      if (hexString.Length % 2 == 1)
        hexString = "0" + hexString;
      byte[] result = new byte[hexString.Length / 2];
      for (int i = 0; i < result.Length; i++)
        result[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
      return result;
    } // end HexToData


    /// <summary>
    /// Contemporary byte copy function
    /// </summary>
    /// <param name="byIn"></param>
    /// <param name="iOffset"></param>
    /// <param name="iCount"></param>
    /// <returns></returns>
    public static byte[] CopyBytes(byte[] byIn, int iOffset, int iCount)
    {
      byte[] byOut = new byte[iCount];
      for (int i = 0; i < iCount; i++)
        byOut[i] = byIn[i + iOffset];
      return byOut;
    } // end Copybytes


    /// <summary>
    /// Contemporary byte copy function
    /// </summary>
    /// <param name="byIn"></param>
    /// <param name="iOffset"></param>
    /// <param name="iCount"></param>
    /// <returns></returns>
    public static void CopyBytes(byte[] byIn, Int32 iOffset, Int32 iCount, ref byte[] byOut, Int32 iOutOffset)
    {
      for (int i = 0; i < iCount; i++)
        byOut[i + iOutOffset] = byIn[i + iOffset];
    } // end Copybytes


    /// <summary>
    /// xor arrays
    /// </summary>
    /// <param name="buf"></param>
    /// <param name="mask"></param>
    /// <param name="count"></param>
    public static void xorbuf(ref byte[] buf, byte[] mask, UInt32 count)
    {
      for (UInt32 i = 0; i < count; ++i)
        buf[i] ^= mask[i];
    } // end xorbuf


    public static bool ArraysEqual(byte[] a1, byte[] a2)
    {
      if (a1 == a2)
        return true;
      if (a1 == null || a2 == null)
        return false;
      if (a1.Length != a2.Length)
        return false;
      for (int i = 0; i < a1.Length; i++)
      {
        if (a1[i] != a2[i])
          return false;
      }
      return true;
    } // end ArraysEqual
    #endregion
  }
}
