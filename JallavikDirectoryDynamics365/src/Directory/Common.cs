/*
 * Keeps two constant strings in XOR-transformed form and returns their plain values through
 * read-only properties, which run the stored text through xorEncryptDecrypt on every read; one
 * routine serves both directions because XOR with a fixed value undoes itself.
 */
using System;

namespace Jallavik.Directory
{
    internal static class Common
    {
        private static readonly String xEREPLICATOR_PASSWORD_PHRASE = "qs&|$#&uhw'}thtt!'h$|}'hu}uuwuu&|$ss";
        private static readonly String xXML_UCCONNECT_CRYPTKEY      = ">pt|}wr\x06|h|}}thq}pvh\x07\x00\x01\x04h}q\x07ppv}\x01}ws|8";

        /// <summary>
        /// XORs each character with 'E' (0x45), so running a result through again gives back the
        /// input; null passes through as null.
        /// </summary>
        private static String xorEncryptDecrypt(String input)
        {
            if (input == null)
                return null;

            Char[] output = new Char[input.Length];
            for (Int32 i = 0; i < input.Length; i++)
            {
                output[i] = (Char)(input[i] ^ 'E');
            }
            return new String(output);
        }
        
        // XOR'ed password to avoid that a user can get the password via dumpbin /strings on the dll
        public static String EREPLICATOR_PASSWORD_PHRASE
        {
            get
            {
                return (xorEncryptDecrypt(xEREPLICATOR_PASSWORD_PHRASE));
            }
        }
        public static String XML_UCCONNECT_CRYPTKEY
        {
             get
            {
                return (xorEncryptDecrypt(xXML_UCCONNECT_CRYPTKEY));
            }
        }
    }
}
