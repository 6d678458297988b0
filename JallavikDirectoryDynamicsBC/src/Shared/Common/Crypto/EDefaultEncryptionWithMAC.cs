/*
 * Encrypts a string under a password into a '$'-prefixed hex string and reverses it, guarded by an
 * HMAC over the plaintext and a password check block. The encoded bytes are an 8-byte salt, an
 * 8-byte encrypted check value, then the CBC-chained ECrypto3DES_EDE2 ciphertext of plaintext,
 * 20-byte MAC and padding. Key and IV come from ECryptoHelper.GenerateKeyIV over password and
 * salt; the MAC key comes from ECryptoHelper.Mash over the password alone. Decode returns false at
 * the first failed length, password, padding or MAC check.
 */
using Jallavik.Directory;
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Jallavik.Shared.Common.Crypto
{
    internal class EDefaultEncryptionWithMAC
    {
        public static bool Encode(string plaintext, string password, ref string encodeddata)
        {
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] passwordBytes = utf8Encoding.GetBytes(password);
            byte[] data = utf8Encoding.GetBytes(plaintext);
            var plainBytes = data;
            // The MAC key depends on the password only, so Decode can rebuild it without the salt.
            byte[] macKey = new byte[16];
            ECryptoHelper.Mash(passwordBytes, ref macKey, 1);
            ECryptoHmac cryptoHmac = new ECryptoHmac();
            cryptoHmac.UncheckedSetKey(macKey);
            // Hashing the password with the current tick count makes the salt, and so the whole
            // output, differ on each call.
            byte[] ticks = utf8Encoding.GetBytes(DateTime.Now.Ticks.ToString());
            byte[] saltInput = new byte[passwordBytes.Length + ticks.Length];
            Array.Copy(passwordBytes, saltInput, passwordBytes.Length);
            Array.Copy(ticks, 0, saltInput, passwordBytes.Length, ticks.Length);
            byte[] salt = new byte[8];
            ECryptoHelper.DefaultHash(saltInput, ref salt);
            Array.Resize(ref salt, 8);
            byte[] check = new byte[8];
            // The check value is the hash of password plus salt; Decode recomputes it to detect a
            // wrong password before decrypting the data.
            byte[] checkInput = new byte[passwordBytes.Length + salt.Length];
            ECryptoHelper.CopyBytes(passwordBytes, 0, passwordBytes.Length, ref checkInput, 0);
            ECryptoHelper.CopyBytes(salt, 0, salt.Length, ref checkInput, passwordBytes.Length);
            ECryptoHelper.DefaultHash(checkInput, ref check);
            byte[] key = new byte[16];
            byte[] iv = new byte[8];
            ECryptoHelper.GenerateKeyIV(passwordBytes, salt, ref key, ref iv);
            byte[] result = new byte[16];
            ECryptoHelper.CopyBytes(salt, 0, 8, ref result, 0);
            ECrypto3DES_EDE2 cipher = new ECrypto3DES_EDE2();
            cipher.m_dir = CipherDir.ENCRYPTION;
            cipher.UncheckedSetKey(key);
            byte[] block = iv.Clone() as byte[];
            byte[] checkBlock = ECryptoHelper.CopyBytes(check, 0, 8);
            // The check is XORed with the IV and encrypted. That ciphertext is both the second 8
            // bytes of the output and the chaining value for the first data block.
            ECryptoHelper.xorbuf(ref block, checkBlock, 8U);
            cipher.ProcessAndXorBlock(block, null, ref block);
            ECryptoHelper.CopyBytes(block, 0, 8, ref result, 8);
            cryptoHmac.Update(plainBytes);
            byte[] mac = cryptoHmac.TruncatedFinal(20);
            Array.Resize(ref data, data.Length + mac.Length);
            Array.Copy(mac, 0, data, data.Length - mac.Length, mac.Length);
            // Always adds 1 to 8 bytes, each equal to the count. Example: 5 plaintext bytes plus
            // the 20-byte MAC give 25, 25 % 8 = 1, so 7 bytes of 7 are added for 32 bytes.
            byte padding = (byte)(8 - data.Length % 8);
            Array.Resize(ref data, data.Length + padding);
            for (byte index = 1; index <= padding; ++index)
                data[data.Length - index] = padding;
            int blockIndex;
            // CBC loop: each block is XORed with the previous ciphertext, then encrypted and
            // appended after the 16 header bytes. The 32-byte example yields 48 bytes, i.e. 96 hex
            // characters.
            for (blockIndex = 1; blockIndex * 8 <= data.Length; ++blockIndex)
            {
                byte[] inputBlock = ECryptoHelper.CopyBytes(data, (blockIndex - 1) * 8, 8);
                ECryptoHelper.xorbuf(ref block, inputBlock, 8U);
                cipher.ProcessAndXorBlock(block, null, ref block);
                Array.Resize(ref result, blockIndex * 8 + 16);
                ECryptoHelper.CopyBytes(block, 0, 8, ref result, blockIndex * 8 + 8);
            }
            encodeddata = "$" + ECryptoHelper.DataToHex(result);
            return true;
        }

        public static bool Decode(string encodeddata, string password, ref string plaintext)
        {
            byte[] passwordBytes = new UTF8Encoding().GetBytes(password);
            byte[] macKey = new byte[16];
            ECryptoHelper.Mash(passwordBytes, ref macKey, 1);
            ECryptoHmac cryptoHmac = new ECryptoHmac();
            cryptoHmac.UncheckedSetKey(macKey);
            // The '$' prefix is optional here.
            if (encodeddata.StartsWith("$"))
                encodeddata = encodeddata.Substring(1);
            if (encodeddata.Length % 2 != 0)
                return false;
            byte[] data = ECryptoHelper.HexToData(encodeddata);
            if (data.Length % 8 != 0)
                return false;
            // Given the multiple-of-8 check, this requires at least 40 bytes: salt, check and
            // three blocks. That is the size of an empty plaintext (0 + 20 MAC + 4 padding).
            if (data.Length < 36)
                return false;
            byte[] salt = ECryptoHelper.CopyBytes(data, 0, 8);
            byte[] key = new byte[16];
            byte[] iv = new byte[8];
            ECryptoHelper.GenerateKeyIV(passwordBytes, salt, ref key, ref iv);
            ECrypto3DES_EDE2 cipher = new ECrypto3DES_EDE2();
            cipher.m_dir = CipherDir.DECRYPTION;
            cipher.UncheckedSetKey(key);
            byte[] ivBlock = iv.Clone() as byte[];
            byte[] plainBlock = new byte[8];
            byte[] checkBlock = new byte[8];
            byte[] firstBlock = ECryptoHelper.CopyBytes(data, 8, 8);
            // Decrypting with the IV as XOR input recovers the check value; a mismatch with the
            // recomputed hash means the password is wrong.
            cipher.ProcessAndXorBlock(firstBlock, ivBlock, ref checkBlock);
            byte[] chain = firstBlock.Clone() as byte[];
            byte[] expectedCheck = new byte[8];
            byte[] checkInput = new byte[passwordBytes.Length + salt.Length];
            ECryptoHelper.CopyBytes(passwordBytes, 0, passwordBytes.Length, ref checkInput, 0);
            ECryptoHelper.CopyBytes(salt, 0, salt.Length, ref checkInput, passwordBytes.Length);
            ECryptoHelper.DefaultHash(checkInput, ref expectedCheck);
            Array.Resize(ref expectedCheck, 8);
            if (!ECryptoHelper.ArraysEqual(expectedCheck, checkBlock))
                return false;
            // Output excludes salt and check. Chaining starts from the encrypted check block,
            // mirroring Encode.
            byte[] decrypted = new byte[data.Length - 16];
            int blockIndex;
            for (blockIndex = 2; blockIndex * 8 < data.Length; ++blockIndex)
            {
                byte[] cipherBlock = ECryptoHelper.CopyBytes(data, blockIndex * 8, 8);
                cipher.ProcessAndXorBlock(cipherBlock, chain, ref plainBlock);
                chain = cipherBlock.Clone() as byte[];
                Array.Copy(plainBlock, 0, decrypted, (blockIndex - 2) * 8, 8);
            }
            // The last byte must be 1 to 8, and that many trailing bytes must all equal it.
            byte padding = decrypted[decrypted.Length - 1];
            if (padding < 1 || padding > 8)
                return false;
            for (int index = 0; index < padding; ++index)
            {
                if (decrypted[decrypted.Length - 1 - index] != padding)
                    return false;
            }
            Array.Resize(ref decrypted, decrypted.Length - padding);
            // After padding removal at least the 20 MAC bytes must remain.
            if (decrypted.Length < 20)
                return false;
            byte[] text = new byte[decrypted.Length - 20];
            Array.Copy(decrypted, text, decrypted.Length - 20);
            byte[] mac = new byte[20];
            Array.Copy(decrypted, decrypted.Length - 20, mac, 0, 20);
            // The MAC is recomputed over the recovered text. plaintext is assigned only after
            // every check passes, so it stays unchanged on any false result.
            cryptoHmac.Update(text);
            if (!ECryptoHelper.ArraysEqual(cryptoHmac.TruncatedFinal(20), mac))
                return false;
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            plaintext = utf8Encoding.GetString(text);
            return true;
        }
    }
}
