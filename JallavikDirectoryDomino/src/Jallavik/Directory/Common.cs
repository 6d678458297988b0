/*
 * Holds two encoded constant strings and decodes one on each read of its property. Decoding XORs
 * every character with 69, and because XOR with the same value undoes itself, the one routine
 * serves both directions.
 */
namespace Jallavik.Directory
{
    internal static class Common
    {
        private static string xorEncryptDecrypt(string input)
        {
            // A null input gives null rather than an exception, and the output always has the same
            // length as the input.
            if (input == null) return null;
            char[] output = new char[input.Length];
            for (int index = 0; index < input.Length; index++)
            {
                output[index] = (char)(input[index] ^ 69);
            }
            return new string(output);
        }

        #region IMPLEMETS_IEDirectoryContact
        private static readonly string xEREPLICATOR_PASSWORD_PHRASE = "qs&|$#&uhw'}thtt!'h$|}'hu}uuwuu&|$ss";
        public static string EREPLICATOR_PASSWORD_PHRASE
        {
            get { return xorEncryptDecrypt(xEREPLICATOR_PASSWORD_PHRASE); }
        }

        #endregion
        #region IMPLEMENTS_IEDirectory

        private static readonly string xXML_UCCONNECT_CRYPTKEY = ">pt|}wr\x06|h|}}thq}pvh\x07\x00\x01\x04h}q\x07ppv}\x01}ws|8";
        public static string XML_UCCONNECT_CRYPTKEY
        {
            get { return xorEncryptDecrypt(xXML_UCCONNECT_CRYPTKEY); }
        }

        #endregion
    }
}
