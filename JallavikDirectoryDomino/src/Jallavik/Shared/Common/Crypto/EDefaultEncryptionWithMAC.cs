/*
 * Encrypts a string under a password and adds a MAC, producing "$" plus hex, and reverses the
 * process. Encode derives a MAC key from the password, hashes the password with 16 random bytes
 * into an 8-byte block stored in clear, and derives the cipher key and IV from password and block.
 * It then writes an encrypted check block, followed by the chained encryption of plaintext, MAC
 * and padding. Decode rebuilds the same key and IV from the clear block. It rejects the input if
 * the check block, padding or MAC does not match.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Jallavik.Shared.Common.Crypto
{
    class EDefaultEncryptionWithMAC
    {
        /// <summary>
        /// Always returns true. For example, a 5-byte UTF-8 plaintext plus the 20-byte MAC makes 25
        /// bytes, padded with 7 to 32. With the 16-byte header that gives 48 bytes before hex
        /// encoding.
        /// </summary>
        public static bool Encode(string plaintext, string password, ref string encodeddata)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] pweBytes = encoding.GetBytes(password);
            byte[] inBuffer = encoding.GetBytes(plaintext);
            // inBuffer2 refers to the same array. Array.Resize below replaces inBuffer with a new
            // array, so inBuffer2 keeps the unpadded plaintext that the MAC covers.
            byte[] inBuffer2 = inBuffer;

            // Compute MAC
            byte[] key = new byte[16];
            // The MAC key depends only on the password, so Decode can rebuild it with nothing
            // stored.
            ECryptoHelper.Mash(pweBytes, ref key, 1);
            ECryptoHmac hmac = new ECryptoHmac();
            hmac.UncheckedSetKey(key);

            // Create random block
            byte[] randomBytes = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // Hashing the password together with the random bytes and keeping 8 bytes gives a
            // per-message block. It is written in clear and, with the password, selects the cipher
            // key and IV.
            byte[] pweAndRandom = new byte[pweBytes.Length + randomBytes.Length];
            Array.Copy(pweBytes, pweAndRandom, pweBytes.Length);
            Array.Copy(randomBytes, 0, pweAndRandom, pweBytes.Length, randomBytes.Length);

            byte[] block = new byte[8];
            ECryptoHelper.DefaultHash(pweAndRandom, ref block);
            Array.Resize<byte>(ref block, 8);

            byte[] plainBlock = new byte[8];
            byte[] pweAndBlock = new byte[pweBytes.Length + block.Length];
            ECryptoHelper.CopyBytes(pweBytes, 0, pweBytes.Length, ref pweAndBlock, 0);
            ECryptoHelper.CopyBytes(block, 0, block.Length, ref pweAndBlock, pweBytes.Length);
            // plainBlock is the hash of password and block. Encrypted as the first chained block,
            // it lets Decode reject a wrong password before it reads the message.
            ECryptoHelper.DefaultHash(pweAndBlock, ref plainBlock);

            byte[] key2 = new byte[16];
            byte[] iv2 = new byte[8];
            ECryptoHelper.GenerateKeyIV(pweBytes, block, ref key2, ref iv2);

            byte[] encryptedData = new byte[16];
            ECryptoHelper.CopyBytes(block, 0, 8, ref encryptedData, 0);
            ECrypto3DES_EDE2 c = new ECrypto3DES_EDE2();
            c.m_dir = CipherDir.ENCRYPTION;
            c.UncheckedSetKey(key2);

            // oldBlock starts as the derived IV and then carries the previous ciphertext block
            // through every later block.
            byte[] oldBlock = iv2;
            byte[] tmp = ECryptoHelper.CopyBytes(plainBlock, 0, 8);
            ECryptoHelper.xorbuf(ref oldBlock, tmp, 8);
            c.ProcessAndXorBlock(oldBlock, null, ref oldBlock);
            ECryptoHelper.CopyBytes(oldBlock, 0, 8, ref encryptedData, 8);

            // Append MAC
            hmac.Update(inBuffer2);
            // Only 20 bytes of the MAC are kept. Decode expects exactly this length at the end of
            // the decrypted data.
            byte[] _mac = hmac.TruncatedFinal(20);
            Array.Resize<byte>(ref inBuffer, inBuffer.Length + _mac.Length);
            Array.Copy(_mac, 0, inBuffer, inBuffer.Length - _mac.Length, _mac.Length);

            // Data padding
            byte paddingLength = (byte)(8 - (inBuffer.Length % 8));
            // Padding always adds 1 to 8 bytes, each equal to the count. A length that is already
            // a multiple of 8 gets a full block of eights, so Decode can always read the count
            // from the last byte.
            Array.Resize<byte>(ref inBuffer, inBuffer.Length + paddingLength);
            for (byte i = 1; i <= paddingLength; i++)
            {
                inBuffer[inBuffer.Length - i] = paddingLength;
            }

            int iBlockNum;
            // Each 8-byte block is XORed with the previous ciphertext block, encrypted and
            // appended after the 16-byte header, so block n lands at offset 8n + 8.
            for (iBlockNum = 1; (iBlockNum * 8) <= inBuffer.Length; iBlockNum++)
            {
                tmp = ECryptoHelper.CopyBytes(inBuffer, (iBlockNum - 1) * 8, 8);
                ECryptoHelper.xorbuf(ref oldBlock, tmp, 8);
                c.ProcessAndXorBlock(oldBlock, null, ref oldBlock);
                Array.Resize<byte>(ref encryptedData, (iBlockNum * 8) + 16);
                ECryptoHelper.CopyBytes(oldBlock, 0, 8, ref encryptedData, (iBlockNum * 8) + 8);
            }

            encodeddata = "$" + ECryptoHelper.DataToHex(encryptedData);
            return true;
        }

        /// <summary>
        /// Returns false, leaving plaintext unchanged, on any format, password, padding or MAC
        /// mismatch. Otherwise it writes the UTF-8 text. The leading "$" is optional.
        /// </summary>
        public static bool Decode(string encodeddata, string password, ref string plaintext)
        {
            byte[] pweBytes = new UTF8Encoding().GetBytes(password);

            byte[] key = new byte[16];
            ECryptoHelper.Mash(pweBytes, ref key, 1);
            ECryptoHmac hmac = new ECryptoHmac();
            hmac.UncheckedSetKey(key);

            if (encodeddata.StartsWith("$"))
            {
                encodeddata = encodeddata.Substring(1);
            }
            if ((encodeddata.Length % 2) != 0)
            {
                return false;
            }

            byte[] encryptedData = ECryptoHelper.HexToData(encodeddata);
            if ((encryptedData.Length % 8) != 0)
            {
                return false;
            }

            // 36 bytes is the 16-byte header plus a 20-byte MAC. Together with the multiple-of-8
            // check, the smallest accepted input is 40 bytes.
            if (encryptedData.Length < (16 + 20))
            {
                return false;
            }

            byte[] block = new byte[8];
            block = ECryptoHelper.CopyBytes(encryptedData, 0, 8);

            byte[] key2 = new byte[16];
            byte[] iv2 = new byte[8];
            // The clear first block and the password reproduce the key and IV that Encode used.
            ECryptoHelper.GenerateKeyIV(pweBytes, block, ref key2, ref iv2);
            ECrypto3DES_EDE2 c = new ECrypto3DES_EDE2();
            c.m_dir = CipherDir.DECRYPTION;
            c.UncheckedSetKey(key2);

            byte[] oldBlock = new byte[8];
            oldBlock = iv2;

            byte[] plainBlock = new byte[8];
            byte[] newBlock = new byte[8];
            byte[] pweAndBlock = new byte[pweBytes.Length + block.Length];

            byte[] encBlock = new byte[8];
            encBlock = ECryptoHelper.CopyBytes(encryptedData, 8, 8);

            // Decrypting the second block should give the hash of password and block. A wrong
            // password gives a different value, and the check below returns false.
            c.ProcessAndXorBlock(encBlock, oldBlock, ref plainBlock);
            oldBlock = encBlock;

            byte[] check = new byte[8];
            ECryptoHelper.CopyBytes(pweBytes, 0, pweBytes.Length, ref pweAndBlock, 0);
            ECryptoHelper.CopyBytes(block, 0, block.Length, ref pweAndBlock, pweBytes.Length);
            ECryptoHelper.DefaultHash(pweAndBlock, ref check);
            Array.Resize<byte>(ref check, 8);

            if (!ECryptoHelper.ArraysEqual(check, plainBlock))
            {
                return false;
            }

            byte[] plainData = new byte[encryptedData.Length - 16];
            byte[] buffer = new byte[8];

            int iBlockNum;
            // Blocks from index 2 onward hold the message, and plainData is sized for all of them,
            // so it ends with the padding. For 48 bytes this loop decrypts blocks 2 to 5 into 32
            // bytes.
            for (iBlockNum = 2; (iBlockNum * 8) < encryptedData.Length; iBlockNum++)
            {
                encBlock = ECryptoHelper.CopyBytes(encryptedData, iBlockNum * 8, 8);

                c.ProcessAndXorBlock(encBlock, oldBlock, ref newBlock);
                oldBlock = encBlock;

                buffer = newBlock;
                Array.Copy(buffer, 0, plainData, (iBlockNum - 2) * 8, 8);
            }

            // Padding is checked before the MAC. The last byte must be between 1 and 8, and that
            // many trailing bytes must all equal it.
            byte paddingLength = plainData[plainData.Length - 1];

            if ((paddingLength < 1) || (paddingLength > 8))
            {
                return false;
            }

            for (int i = 0; i < paddingLength; i++)
            {
                if (plainData[plainData.Length - 1 - i] != paddingLength)
                {
                    return false;
                }
            }

            Array.Resize<byte>(ref plainData, plainData.Length - paddingLength);
            // After the padding is removed, at least the 20-byte MAC must remain.
            if (plainData.Length < 20)
            {
                return false;
            }

            byte[] uncheckedPlainBuffer = new byte[plainData.Length - 20];
            Array.Copy(plainData, uncheckedPlainBuffer, plainData.Length - 20);

            byte[] receivedMac = new byte[20];
            Array.Copy(plainData, plainData.Length - 20, receivedMac, 0, 20);

            // The MAC is recomputed over the recovered text with the password-derived key and must
            // equal the trailing 20 bytes.
            hmac.Update(uncheckedPlainBuffer);
            if (!ECryptoHelper.ArraysEqual(hmac.TruncatedFinal(20), receivedMac))
            {
                return false;
            }

            UTF8Encoding encoding = new UTF8Encoding();
            plaintext = encoding.GetString(uncheckedPlainBuffer);
            return true;
        }
    }
}
