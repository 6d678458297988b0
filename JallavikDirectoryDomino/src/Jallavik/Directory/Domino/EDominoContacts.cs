using CyviTor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Jallavik.Directory.Domino
{
     /// <summary>
     /// Indexed access to all contacts, keeping one cache block loaded and fetching another when an
     /// index falls outside it.
     /// </summary>
     class EDominoContacts : XmlDocument, IECOMContacts
    {
        /* basic tracking management */
        private SourceReadCache _sourceBlockCache;
        public EDominoContacts()
        {
            /* first block is always fetched first */
            _sourceBlockCache = EDominoDrapi.ReadCacheBlock(0);
        }
        /* all contacts count*/
        public int Count { get { return _sourceBlockCache == null ? 0 : _sourceBlockCache.TotalEntries; } }

        /* current readcache block initial index*/
        private int StartIndex { get { return _sourceBlockCache == null ? 0 : _sourceBlockCache.StartIndex; } }

        /* number of records in current readcache block */
        private int RetrievedCount { get { return _sourceBlockCache == null ? 0 : _sourceBlockCache.Records.Count; } }

        /* read cache block size */
        private int CacheSize { get { return _sourceBlockCache == null ? 0 : _sourceBlockCache.CacheSize;  } }

        /* provide next record*/
        public object this[int Index]
        { 
            get 
            {
                /* check for valid index */
                if (Index >= Count || Index < 0)
                    return null;
                /* see if current cache block contains this index*/
                if( (Index < StartIndex) || (Index >= StartIndex + RetrievedCount))
                {
                    /* read from server and adapt cache startindex to be a multiple of cache size.*/
                    int nAdaptedIndex = (Index / CacheSize) * CacheSize;
                    // The block start is rounded down to a multiple of the cache size, e.g. index
                    // 457 with size 200 loads the block at 400; a cache size of 0 here would
                    // divide by zero.
                    var sourceBlock = EDominoDrapi.ReadCacheBlock(nAdaptedIndex);
                    /* no source block receive or empty source, nothing to do: the current block stays*/
                    if (sourceBlock == null || sourceBlock.Records.Count == 0)
                        return null;
                    _sourceBlockCache = sourceBlock;
                }
                /* return iterator for current index*/
                int nIndex = Index - StartIndex;
                // Guards against a block shorter than expected, such as the last one, where the
                // index can still lie beyond its records.
                if (nIndex>=0 && nIndex<RetrievedCount)
                    return new EDominoContact(_sourceBlockCache.Records[nIndex]);
                return null;
            }
        }

        IEnumerator IECOMContacts.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
