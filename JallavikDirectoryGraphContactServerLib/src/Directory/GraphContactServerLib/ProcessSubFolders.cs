using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Jallavik.Directory.GraphContactServerLib
{
  /// <summary>
  /// Class ProcessSubFolders
  ///
  /// Fetches every contact folder below the configured folders, at any depth, through the same
  /// Graph calls as the contacts. A folder pair whose user equals its folder id stands for the
  /// user's default contacts folder, whose subfolders are the user's contact folders.
  /// </summary>
  internal class ProcessSubFolders : ProcessResultCallback
  {
    private readonly List<KeyValuePair<string, string>> _prepared = new List<KeyValuePair<string, string>>();
    private readonly GraphContacts _caller = new GraphContacts();
    private string _user;
    private List<string> _found;

    internal ProcessSubFolders(List<KeyValuePair<string, string>> folders)
    {
      string baseUrl = AppSetSrv.Instance.AppUri + "/" + AppSetSrv.Instance.AppVersion + "/users/";
      foreach (var folder in folders)
      {
        _user = folder.Key;
        var pending = new Queue<string>();
        pending.Enqueue(folder.Key == folder.Value
          ? baseUrl + folder.Key + "/contactFolders"
          : baseUrl + folder.Key + "/contactFolders/" + folder.Value + "/childFolders");
        while (pending.Count > 0)
        {
          // the callback collects this folder list's ids, following its next links
          _found = new List<string>();
          if (_caller.Call(pending.Dequeue(), this).Result != HttpStatusCode.OK)
            continue;
          foreach (string id in _found)
          {
            _prepared.Add(new KeyValuePair<string, string>(_user, id));
            pending.Enqueue(baseUrl + _user + "/contactFolders/" + id + "/childFolders");
          }
        }
      }
    }

    /// <summary>
    /// The subfolders found, as (user, folder id) pairs
    /// </summary>
    internal IEnumerable<KeyValuePair<string, string>> GetPreparedFolders()
    {
      return _prepared;
    }

    void ProcessResultCallback.ProcessResultJson(string sUrl, JObject jResult, string sExtra)
    {
      _found.AddRange(jResult["value"].Select(f => f["id"].ToString()));
      JToken jNext = jResult["@odata.nextLink"];
      if (jNext != null)
        _caller.Call(jNext.ToString(), this).Wait();
    }

    void ProcessResultCallback.ProcessResultMedia(string sUrl, JObject jResult, string sExtra)
    {
    }
  }
}
