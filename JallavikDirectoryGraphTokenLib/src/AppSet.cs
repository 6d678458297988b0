/*
 * Holds one process-wide set of proxy settings. The private constructor and static initializer
 * make Instance the only object; SetProxy writes it and GraphHttpClientFactory reads it.
 */
#nullable enable
namespace Jallavik.Directory.GraphTokenLib
{
    public sealed class AppSet
    {
        AppSet() { }
        public static AppSet Instance
        {
            get; private set;
        }
        static AppSet() { Instance = new AppSet(); }
        public bool ProxyUse { get; set; }
        public string? ProxySvr { get; set; }
        public string? ProxyByP { get; set; }
        public string? ProxyUsr { get; set; }
        public string? ProxyPwd { get; set; }
    }
}
