/*
 * Stores two masked constant strings and exposes them through properties that unmask the value on
 * each read. The routine XORs every character with a fixed value, so the same call both masks and
 * unmasks, because XOR-ing twice restores the input.
 */
namespace Jallavik.Directory
{
    internal static class Common
    {
        private static readonly string xEREPLICATOR_PASSWORD_PHRASE = "<password-phrase>";
        private static readonly string xXML_UCCONNECT_CRYPTKEY = "<crypt-key>";

        private static string xorEncryptDecrypt(string input)
        {
            // A null input returns null rather than throwing, so an unset constant reads back as
            // null.
            if (input == null)
                return null;
            char[] output = new char[input.Length];
            for (int i = 0; i < input.Length; i++)
                output[i] = (char)(input[i] ^ 69);
            return new string(output);
        }

        public static string EREPLICATOR_PASSWORD_PHRASE { get { return xorEncryptDecrypt(xEREPLICATOR_PASSWORD_PHRASE); } }

        public static string XML_UCCONNECT_CRYPTKEY { get { return xorEncryptDecrypt(xXML_UCCONNECT_CRYPTKEY); } }
    }
}
