using System;


namespace Jallavik.Shared.Common.Crypto
{
    class EDefaultEncryptionWithMAC
    {
        public static bool Encode(string plaintext, string password, ref string encodeddata)
        {
            // prepare plaintext and password in binary format
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            byte[] abPassword = enc.GetBytes(password);
            byte[] abPlainText = enc.GetBytes(plaintext);

            byte[] abDataToEncrypt = abPlainText;

            //
            // calculate double MD5 password hash
            //

            byte[] pwdhash = new byte[16];
            ECryptoHelper.Mash(abPassword, ref pwdhash, 1);

            //  prepare hmac object for calculating data file hmac
            ECryptoHmac hmac = new ECryptoHmac();
            hmac.UncheckedSetKey(pwdhash);

            //
            //  Salt Generation
            //  attention: you should never use a salt or IV twice per password
            //  get random bytes from a cryptographic random source as entropy for salt generation

            byte[] abEntropy = new byte[16];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(abEntropy);
            }
            //  attach entropy at the end of the hash
            byte[] abPasswordAndEntropy = new byte[abPassword.Length + abEntropy.Length];
            Array.Copy(abPassword, abPasswordAndEntropy, abPassword.Length);
            Array.Copy(abEntropy, 0, abPasswordAndEntropy, abPassword.Length, abEntropy.Length);

            //  get a first hash of password + entropy
            byte[] abHash = new byte[8];
            ECryptoHelper.DefaultHash(abPasswordAndEntropy, ref abHash);

            //  we don't bother with generating 16 bytes and just take the first 8 
            Array.Resize<byte>(ref abHash, 8);

            // get salt 
            // we use the same hash algorithm of course for derivating the salt 
            // salt = hash(password + hash(password + entropy))
            //  get hash of password and previous hash 
            byte[] abSaltInput = new byte[8];
            byte[] abHashIn = new byte[abPassword.Length + abHash.Length];
            ECryptoHelper.CopyBytes(abPassword, 0, abPassword.Length, ref abHashIn, 0);
            ECryptoHelper.CopyBytes(abHash, 0, abHash.Length, ref abHashIn, abPassword.Length);
            ECryptoHelper.DefaultHash(abHashIn, ref abSaltInput);         // again, we don't need all 16 bytes MD5 so we take the first 8 


            //  
            //  IV and Key Generation
            //  derive IV and encryption key from password and salt 
            byte[] globalkey = new byte[16];
            byte[] globalIV = new byte[8];

            ECryptoHelper.GenerateKeyIV(abPassword, abHash, ref globalkey, ref globalIV);

            //  
            //  Data Header Construction

            //  data file output byte array must be long enough for header +  16 bytes
            var encodedBA = new byte[16];

            // fill header into cipher 
            // SALT_SIZE = 8
            ECryptoHelper.CopyBytes(abHash, 0, 8, ref encodedBA, 0);


            //  instantiate cipher object and initialize key
            ECrypto3DES_EDE2 myCipher = new ECrypto3DES_EDE2();
            myCipher.m_dir = CipherDir.ENCRYPTION;
            myCipher.UncheckedSetKey(globalkey);

            // initialize globalIV chaining
            byte[] chainIV = new byte[8] ;
            // globalIV is quite unique so we don't need to send more than 8 bytes
            chainIV = globalIV;
            
            // take the salt, encrypt it and write it into the output file header
            byte[] tmpIn = new byte [8];
            tmpIn = ECryptoHelper.CopyBytes(abSaltInput, 0, 8);
            ECryptoHelper.xorbuf(ref chainIV, tmpIn, 8);
            myCipher.ProcessAndXorBlock(chainIV, null, ref chainIV); // this is ECB mode!
            ECryptoHelper.CopyBytes(chainIV, 0, 8, ref encodedBA, 8);


            //
            //  hmac for encrypted file: message digest creation for integrity checks
            //  calculate hmac of the current plaintext block, and add it after the plaintext, as part of our new plaintext
            //  the padding will be the hmac of the whole file 
            hmac.Update(abDataToEncrypt);

            byte[] abDigest = hmac.TruncatedFinal(20);
            Array.Resize<byte>(ref abPlainText, abPlainText.Length + abDigest.Length);
            Array.Copy(abDigest, 0, abPlainText, abPlainText.Length - abDigest.Length, abDigest.Length);

            // Padding with PKCS#5 scheme
            byte ucPadding = (byte)(8 - abPlainText.Length % 8);
            Array.Resize<byte>(ref abPlainText, abPlainText.Length + ucPadding);

            for (byte i = 1; i <= ucPadding; i++)
            {
                abPlainText[abPlainText.Length - i] = ucPadding;
            }


            //
            //  data encryption
            for (int currentblock = 1; currentblock * 8 <= abPlainText.Length; currentblock++)
            {
                tmpIn = ECryptoHelper.CopyBytes(abPlainText, (currentblock - 1) * 8, 8);
                //  xor plaintext with output of last block crypt
                ECryptoHelper.xorbuf(ref chainIV, tmpIn, 8);

                myCipher.ProcessAndXorBlock(chainIV, null, ref chainIV); // this is ECB mode!

                // increase output buffer for new block, add block to output buffer
                Array.Resize<byte>(ref encodedBA, currentblock * 8 + 16);
                ECryptoHelper.CopyBytes(chainIV, 0, 8, ref encodedBA, currentblock * 8 + 8);
            } // for loop all data blocks

            encodeddata = "$" + ECryptoHelper.DataToHex(encodedBA);
            return true;
        } // on encrypted buffer output 

        public static bool Decode(string encodeddata, string password, ref string plaintext)
        {

            // prepare password in binary format
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            byte[] abPassword = enc.GetBytes(password);

            //
            //  calculate double md5 password hash
            //

            byte[] pwdhash = new byte[16];
            ECryptoHelper.Mash(abPassword, ref pwdhash, 1);

            //  prepare hmac object for calculating data file hmac
            ECryptoHmac hmac = new ECryptoHmac();
            hmac.UncheckedSetKey(pwdhash);

            // convert hex string input into converted data

            if (encodeddata.StartsWith("$"))
            {
                encodeddata = encodeddata.Substring(1);
            }
            if (encodeddata.Length % 2 != 0)
            {
                return false;
            }
            byte[] abEncodedData = ECryptoHelper.HexToData(encodeddata);

            //  we expect Chaining = 64 bit => length of file w/out HMAC, IV etc must be mod 8
            if ((abEncodedData.Length % 8 != 0))
            {
                return false;
            }
            if ((abEncodedData.Length < 8 + 8 + 20))
            {
                return false;
            }

            //  
            //  Data Header read:
            // 

            byte[] abSaltHashOld = new byte[8];
            abSaltHashOld = ECryptoHelper.CopyBytes(abEncodedData, 0, 8);

            //
            //  Key and IV generation for encrypting symmetric key
            //  derive IV and encryption key from password and salt 
            //
            byte[] globalkey = new byte[16];
            byte[] globalIV = new byte[8];

            ECryptoHelper.GenerateKeyIV(abPassword, abSaltHashOld, ref globalkey, ref globalIV);

            //
            //  data header decryption and output
            //
            ECrypto3DES_EDE2 myCipher = new ECrypto3DES_EDE2();
            myCipher.m_dir = CipherDir.DECRYPTION;
            myCipher.UncheckedSetKey(globalkey);

            //  chaining IV set to globalIV 
            byte[] chainIV = new byte[8];
            chainIV = globalIV;

            // current input is used as next expected chaining IV
            byte[] abBlock = new byte[8];
            byte[] abInput = new byte[8];
            byte[] abSalt = new byte[8];
            abInput = ECryptoHelper.CopyBytes(abEncodedData, 8, 8);
            myCipher.ProcessAndXorBlock(abInput, chainIV, ref abSalt);

            chainIV = abInput;

            // generate hash salt  
            byte[] abValidSaltHash = new byte[8];
            byte[] abHashIn = new byte[abPassword.Length + abSaltHashOld.Length];
            ECryptoHelper.CopyBytes(abPassword, 0, abPassword.Length, ref abHashIn, 0);
            ECryptoHelper.CopyBytes(abSaltHashOld, 0, abSaltHashOld.Length, ref abHashIn, abPassword.Length);
            ECryptoHelper.DefaultHash(abHashIn, ref abValidSaltHash);         // again, we don't need all 16 bytes MD5 so we take the first 8 
            Array.Resize<byte>(ref abValidSaltHash, 8);

            // check salt
            if (!ECryptoHelper.ArraysEqual(abValidSaltHash, abSalt))
            {
                return false;
            }


            //
            //  data decryption into allocated memory
            byte[] abOutput = new byte[abEncodedData.Length - 16];
            for (int i = 2; i * 8 < abEncodedData.Length; i++)
            {
                abInput = ECryptoHelper.CopyBytes(abEncodedData, i * 8, 8);
                myCipher.ProcessAndXorBlock(abInput, chainIV, ref abBlock);
                chainIV = abInput;
                Array.Copy(abBlock, 0, abOutput, (i - 2) * 8, 8);

            }  // decrypt all data blocks 


            //
            // check and resize decrypted data

            // get padding byte that tells us how many bytes to ignore
            byte ucPadding = abOutput[abOutput.Length - 1];

            if ((ucPadding < 1) || (ucPadding > 8))
            {
                return false;
            }


            for (int i = 0; i < ucPadding; i++)
            {
                if (abOutput[abOutput.Length - 1 - i] != ucPadding)
                {
                    return false;
                }
            }

            Array.Resize<byte>(ref abOutput, abOutput.Length - ucPadding);

            // cut down the dump length to cut off hmac at the end

            if ((abOutput.Length < 20))
            {
                return false;           // file header smaller than hmac length?
            }

            //  plaintext length is file length
            int nPtLength = abOutput.Length - 20;

            byte[] abOutputPlainText = new byte[nPtLength];
            Array.Copy(abOutput, abOutputPlainText, abOutput.Length - 20);

            //  store hmac for later comparison
            //  HMAC is written at the end of the unpadded data file
            byte[] abSecuredHMAC = new byte[20];
            Array.Copy(abOutput, abOutput.Length - 20, abSecuredHMAC, 0, 20);

            
            //  process sec-hmac over the decrypted data with the specified hmac algorithm
            hmac.Update(abOutputPlainText);

            if (ECryptoHelper.ArraysEqual(hmac.TruncatedFinal(20), abSecuredHMAC))
            {
                // Hmac matching.... 
                // we assume that no hash collisions will ever creep in 
                // because this is the only check for data hasn't been manipulated 
            }
            else
            {
                return false;
            }

            //
            //  output password buffer to global string
            var u8 = new System.Text.UTF8Encoding();
            plaintext = u8.GetString(abOutputPlainText);
            return true;
        } // decrypt buffer

    }; // edefault encryption with mac


}
