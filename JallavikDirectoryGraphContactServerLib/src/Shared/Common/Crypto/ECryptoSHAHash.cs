using System;
using System.IO;
using System.Security.Cryptography;


namespace Jallavik.Shared.Common.Crypto
{
  /// <summary>
  /// Incremental SHA-1: collects the bytes given since the last restart; each final restarts it.
  /// </summary>
  internal class ECryptoSHAHash
  {
    private MemoryStream m_data = new MemoryStream();

    /// <summary>
    /// Drop all bytes collected so far
    /// </summary>
    public void Restart()
    {
      m_data = new MemoryStream();
    } // end Restart


    /// <summary>
    /// Add bytes to the hash
    /// </summary>
    /// <param name="input">input</param>
    public void Update(byte[] input)
    {
      m_data.Write(input, 0, input.Length);
    } // end Update


    /// <summary>
    /// 20-byte SHA-1 digest of all bytes since the last restart
    /// </summary>
    public byte[] Final()
    {
      byte[] digest;
      using (SHA1 sha = SHA1.Create())
        digest = sha.ComputeHash(m_data.ToArray());
      Restart();
      return digest;
    } // end Final


    /// <summary>
    /// The first iSize bytes of the digest
    /// </summary>
    public byte[] TruncatedFinal(Int32 iSize)
    {
      return ECryptoHelper.CopyBytes(Final(), 0, iSize);
    } // end TruncatedFinal

  } // end class ECryptoSHAHash
} // end namespace
