using System;
using System.Security.Cryptography;


namespace Jallavik.Shared.Common.Crypto
{
  internal class ECryptoHmac
  {
    private bool m_innerHashKeyed;
    private byte[] m_buf = new byte[2 * Blocksize + Digestsize];
    private ECryptoSHAHash m_hash = new ECryptoSHAHash();

    private static byte Blocksize = 64;
    private static byte Digestsize = 20;
    private static int AccessIpad = 0;
    private static int AccessOpad = Blocksize;
    private static int AccessInnerHash = 2 * Blocksize;

    /// <summary>
    /// Reset hash context for later reuse
    /// </summary>
    private void Restart()
    {
      if (m_innerHashKeyed)
      {
        m_hash.Restart();
        m_innerHashKeyed = false;
      }
    } // end Restart


    /// <summary>
    /// Key message into multiple blocks
    /// </summary>
    /// <param name="userKey"></param>
    public void UncheckedSetKey(byte[] userKey)
    {
      Restart();
      // A key longer than the block size is replaced by its hash
      if (userKey.Length > Blocksize)
        ECryptoHelper.DefaultHash(userKey, ref userKey);
      ECryptoHelper.CopyBytes(userKey, 0, userKey.Length, ref this.m_buf, AccessIpad);

      // Pad the key with zeros up to the block size
      for (int i = 0; i < Blocksize - userKey.Length; i++)
        this.m_buf[AccessIpad + userKey.Length + i] = 0;

      for (int i = 0; i < Blocksize; i++)
      {
        this.m_buf[AccessOpad + i] = (byte)(this.m_buf[AccessIpad + i] ^ 0x5C);
        this.m_buf[AccessIpad + i] ^= 0x36;
      }
    } // end UncheckedSetKey


    /// <summary>
    /// Distribute message over multiple blocks
    /// </summary>
    void KeyInnerHash()
    {
      byte[] initVector = ECryptoHelper.CopyBytes(this.m_buf, AccessIpad, Blocksize);
      this.m_hash.Update(initVector);
      this.m_innerHashKeyed = true;
    } // end KeyInnerHash 


    /// <summary>
    /// Update hash context with message blocks
    /// </summary>
    /// <param name="input">input</param>
    public void Update(byte[] input)
    {
      if (!this.m_innerHashKeyed)
        this.KeyInnerHash();
      this.m_hash.Update(input);
    } // end Update


    /// <summary>
    /// Calculate HMAC
    /// </summary>
    /// <param name="iSize">input</param>
    /// <returns>HMAC</returns>
    public byte[] TruncatedFinal(Int32 iSize)
    {
      if (!this.m_innerHashKeyed)
        this.KeyInnerHash();
      byte[] hash = this.m_hash.Final();
      ECryptoHelper.CopyBytes(hash, 0, hash.Length, ref this.m_buf, AccessInnerHash);
      Array.Resize(ref hash, Blocksize);
      ECryptoHelper.CopyBytes(this.m_buf, AccessOpad, Blocksize, ref hash, 0);
      this.m_hash.Update(hash);
      Array.Resize(ref hash, Digestsize);
      ECryptoHelper.CopyBytes(this.m_buf, AccessInnerHash, Digestsize, ref hash, 0);
      this.m_hash.Update(hash);
      hash = this.m_hash.TruncatedFinal(iSize);
      this.m_innerHashKeyed = false;
      return hash;
    } // end TruncatedFinal

  } // end class ECryptoHmac
} // end namespace
