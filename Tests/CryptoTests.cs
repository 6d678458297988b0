/*
 * Checks the Domino assembly's own crypto classes against the .NET ones: ECryptoHmac against
 * HMACSHA1 for a short and a long key, ECrypto3DES_EDE2 against TripleDES in ECB mode with no
 * padding over random blocks in both directions, and ECryptoManager string encryption for a round
 * trip and for a MAC check that must fail once the text is changed.
 */
extern alias Domino;
using System;
using System.Linq;
using System.Security.Cryptography;
using Domino::Jallavik.Shared.Common.Crypto;
using Xunit;

namespace Tests
{
    public class CryptoTests
    {
        [Theory]
        [InlineData(16)]
        [InlineData(100)] // longer than the block size: hashed first
        public void HmacMatchesHmacSha1(int keyLength)
        {
            // Each key byte is i * 7 cast to byte, so the longer key wraps past 255 (i = 37 gives
            // 259, kept as 3).
            byte[] key = Enumerable.Range(1, keyLength).Select(i => (byte)(i * 7)).ToArray();
            byte[] message = System.Text.Encoding.UTF8.GetBytes("The quick brown fox jumps over the lazy dog, twice over the block size of SHA-1.");
            var hmac = new ECryptoHmac();
            hmac.UncheckedSetKey(key);
            hmac.Update(message);
            // TruncatedFinal(20) keeps the whole 20-byte SHA-1 length, so the full MAC is
            // compared.
            Assert.Equal(new HMACSHA1(key).ComputeHash(message), hmac.TruncatedFinal(20));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TripleDesEde2MatchesTripleDes(bool encrypt)
        {
            var dir = encrypt ? CipherDir.ENCRYPTION : CipherDir.DECRYPTION;
            // Sixteen key bytes give two-key triple DES, where the first key half is used again as
            // the third key; TripleDES takes the same 16-byte key.
            byte[] key = { 0x7B, 0x57, 0x71, 0x59, 0x9B, 0xBC, 0xA8, 0xC1, 0x28, 0x12, 0xC6, 0x46, 0x79, 0x4A, 0x65, 0xAC };
            var tdes = TripleDES.Create();
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.None;
            tdes.Key = key;
            var oracle = dir == CipherDir.ENCRYPTION ? tdes.CreateEncryptor() : tdes.CreateDecryptor();
            var cipher = new ECrypto3DES_EDE2 { m_dir = dir };
            cipher.UncheckedSetKey(key);
            // The fixed seed gives the same 20 blocks on every run.
            var random = new Random(46);
            for (int n = 0; n < 20; n++)
            {
                byte[] block = new byte[8], expected = new byte[8], actual = new byte[8];
                random.NextBytes(block);
                oracle.TransformBlock(block, 0, 8, expected, 0);
                cipher.ProcessAndXorBlock(block, null, ref actual);
                Assert.Equal(expected, actual);
            }
        }

        [Fact]
        public void EncryptedSettingRoundTripsAndRejectsTampering()
        {
            string cipher = ECryptoManager.EncryptString("s3cret pässword", "phrase");
            Assert.StartsWith("$", cipher);
            Assert.Equal("s3cret pässword", ECryptoManager.DecryptString(cipher, "phrase"));

            char[] tampered = cipher.ToCharArray();
            // One character is switched between '0' and '1', so the text differs from the
            // encrypted one and Decode must return false.
            tampered[40] = tampered[40] == '0' ? '1' : '0';
            string plain = "";
            Assert.False(EDefaultEncryptionWithMAC.Decode(new string(tampered), "phrase", ref plain));
        }
    }
}
