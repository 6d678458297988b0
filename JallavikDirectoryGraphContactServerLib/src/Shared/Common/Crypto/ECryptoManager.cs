/*
 * Two static wrappers pass a text and key to EDefaultEncryptionWithMAC and return the string it
 * writes back through its ref argument.
 */
using System.Security.Cryptography;


namespace Jallavik.Shared.Common.Crypto
{
  internal class ECryptoManager
  {
    public static string EncryptString(string text, string key)
    {
      string cipher = "";
      EDefaultEncryptionWithMAC.Encode(text, key, ref cipher);
      return cipher;
    }


    public static string DecryptString(string text, string key)
    {
      string plain = "";
      EDefaultEncryptionWithMAC.Decode(text, key, ref plain);
      return plain;
    }
  }
}
