/*
 * Splits a mailbox store entry id byte array into a 60-byte block of fixed-size header fields
 * followed by two strings: a NUL-terminated server short name and a NUL-terminated mailbox DN.
 * Service.GetMailboxAddress uses only the DN, to find the mailbox in the directory.
 */
using System.Text;

namespace EWSReplicator
{
    class StoreObjectEntryID
    {
        private bool bValid;
        private byte[] flags;
        private byte[] ProviderUID;
        private byte version;
        private byte flag;
        private byte[] DLLFileName;
        private byte[] WrappedFlags;
        private byte[] WrappedProviderUID;
        private byte[] WrappedType;
        private string ServerShortname;
        private string MailboxDN;

        /// <summary>
        /// Parsing happens once here, and the getters only return what it found. Because ParseData
        /// always returns true, bValid ends up true for any input it does not throw on.
        /// </summary>
        public StoreObjectEntryID(byte[] data)
        {
            this.bValid = false;
            this.flags = new byte[4];
            this.ProviderUID = new byte[16];
            this.version = 0;
            this.flag = 0;
            this.DLLFileName = new byte[14];
            this.WrappedFlags = new byte[4];
            this.WrappedProviderUID = new byte[16];
            this.WrappedType = new byte[4];
            this.ServerShortname = "";
            this.MailboxDN = "";
            this.bValid = ParseData(data);
        }

        public string GetServerShortname()
        {
            return this.ServerShortname;
        }

        public string GetMailboxDN()
        {
            return this.MailboxDN;
        }
        /// <summary>
        /// Walks the bytes once and routes each by index: 0-3 flags, 4-19 provider UID, 20 version,
        /// 21 flag, 22-35 file name, 36-39 wrapped flags, 40-55 wrapped provider UID, 56-59 wrapped
        /// type. Shorter input leaves the remaining fields at zero or empty. From index 60 on,
        /// bytes form the server name up to the first zero, then the DN up to the next zero.
        /// Anything after that is ignored, and an unterminated DN runs to the end. For a tail ABC,
        /// 0, XYZ, 0 the results are ABC and XYZ.
        /// </summary>
        private bool ParseData(byte[] data)
        {
            bool bStrings = false;
            for (int i = 0; i < data.Length; i++)
            {
                if (i < 4)
                {
                    flags[i] = data[i];
                }
                else if (i < 20)
                {
                    ProviderUID[i - 4] = data[i];
                }
                else if (i < 21)
                {
                    version = data[i];
                }
                else if (i < 22)
                {
                    flag = data[i];
                }
                else if (i < 36)
                {
                    DLLFileName[i - 22] = data[i];
                }
                else if (i < 40)
                {
                    WrappedFlags[i - 36] = data[i];
                }
                else if (i < 56)
                {
                    WrappedProviderUID[i - 40] = data[i];
                }
                else if (i < 60)
                {
                    WrappedType[i - 56] = data[i];
                }
                else if (!bStrings)
                {
                    if (i >= 60)
                    {
                        if (data[i] == 0)
                            bStrings = true;
                        else
                            ServerShortname += Encoding.ASCII.GetString(data, i, 1);
                    }
                }
                else
                {
                    if (i >= 60)
                    {
                        if (data[i] == 0)
                            break;
                        else
                            MailboxDN += Encoding.ASCII.GetString(data, i, 1);
                    }
                }
            }
            return true;
        }
    }
}
