using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using System.Runtime.InteropServices;

namespace EWSReplicator
{
    /// <summary>
    /// This class allows for iteration through the various  Exchange server versions
    /// starting with the most recent,. When making connections to an Exchange
    /// Server, each version may not work as there are a number of changes between
    /// releases which may cause errors.
    /// </summary>
    [ComVisible(false)]
    public class ExVersion : List<ExchangeVersion>
    {
        /// <summary>
        /// The list is ordered newest first, so a caller walking it tries the most recent version
        /// before older ones.
        /// </summary>
        public ExVersion()
        {
            this.Add(ExchangeVersion.Exchange2013_SP1);
            this.Add(ExchangeVersion.Exchange2013);
            this.Add(ExchangeVersion.Exchange2010_SP2);
            this.Add(ExchangeVersion.Exchange2010_SP1);
            this.Add(ExchangeVersion.Exchange2010);
            this.Add(ExchangeVersion.Exchange2007_SP1);
        }
    }
}
