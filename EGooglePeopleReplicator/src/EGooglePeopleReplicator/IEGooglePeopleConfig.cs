using System.Runtime.InteropServices;

namespace EGooglePeopleReplicator
{
    /// <summary>
    /// COM interface of the configuration calls that the host's Google People wizard makes.
    /// </summary>
    [ComVisible(true)]
    [Guid("6A1D3C58-2B7E-4F90-8C45-D3E7B9A2F106")]
    public interface IEGooglePeopleConfig
    {
        int ReadConfigurationData(string sPathClientId, out string sClientId, out string sClientPass);
        int SetConfigurationData(string sPathClientId);
        int GetConfigurationData(out string sXmlAttributes);
        bool GetAuthStoreBase64(out string sAuthstoreBas64);
        int ResetAuthStore();
    }

    /// <summary>
    /// The host's progress sink, handed in through RegisterProgressCallback.
    /// </summary>
    [ComVisible(true)]
    [Guid("1F8B6E24-7D3A-4C59-B0E1-92A4C6D8E375")]
    public interface IProgressCallback
    {
        void ProgressInfo(int lStep, int lMax, string bszInfo);
    }

    /// <summary>
    /// State of the connector.
    /// </summary>
    public enum EGoogleConnectorState
    {
        eIdle = 0,
    }
}
