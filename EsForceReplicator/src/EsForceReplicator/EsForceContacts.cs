/*
 * Pages through query results as contacts. The constructor runs the query on the shared client;
 * MoveFirst takes the first page, and MoveNext walks through it, fetching the next page when the
 * index passes the end. Count, the indexer and the enumerator act on the current page only and
 * need MoveFirst first, because the page array is null until then.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using CyviTor;
using EsForceReplicator.sforce;

namespace EsForceReplicator
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class EsForceContacts : IECOMContacts
    {
        private string _sObject;
        private sObject[] _arrItems;
        private EsForceReplicateClient _sForceClient = null;
        /// <summary>
        /// Stays at -1 until MoveFirst sets it to 0; MoveNext increments it before use.
        /// </summary>
        private int _iCurrentIndex = -1;

        public EsForceContacts(EsForceReplicateClient sForceClient, EsForceAttributes attributes)
        {
            _sObject = attributes.GetObjectName();
            _sForceClient = sForceClient;
            // The query runs here, so a failing query surfaces from the constructor, and the
            // client already holds the first page afterwards.
            _sForceClient.QueryObject(_sObject, attributes);

        }

        /// <summary>
        /// The client keeps only its latest result, so MoveFirst called after MoveNext has fetched
        /// a later page starts at that later page.
        /// </summary>
        public IECOMContact MoveFirst()
        {
            _iCurrentIndex = 0;
            _arrItems = _sForceClient.GetFirstPage();
            if (_arrItems.Length == 0)
                return null;
            return new EsForceContact(_arrItems[_iCurrentIndex]);
        }

        /// <summary>
        /// Example: on a two-record page at index 1, the increment gives 2, which is past the end,
        /// so the next page is fetched and the index reset to 0. At the end of the results
        /// GetNextPage returns null, and so does this method; an empty fetched page also gives
        /// null. Before MoveFirst the array is null, nothing is fetched, and the result is null.
        /// </summary>
        public IECOMContact MoveNext()
        {
            if (_arrItems != null && ++_iCurrentIndex >= _arrItems.Length)
            {
                _arrItems = _sForceClient.GetNextPage();
                _iCurrentIndex = 0;
            }
            if (_arrItems != null && _iCurrentIndex < _arrItems.Length)
            {
                return new EsForceContact(_arrItems[_iCurrentIndex]);
            }
            return null;
        }

        public int Count
        {
            get { return _arrItems.Length; }
        }

        public IEnumerator GetEnumerator()
        {
            return _arrItems.GetEnumerator();
        }

        public dynamic this[int Index]
        {
            get { return new EsForceContact(_arrItems[Index]); }
        }
    }
}
