using System;
using System.IO;

namespace Tests
{
    /// <summary>Where the stand-ins are: stubs/start.sh must have run (the README's test command does).</summary>
    static class Stand
    {
        public static readonly string Dir = Environment.GetEnvironmentVariable("STUBS_DIR") ?? "/tmp/backend-stubs";

        public const string Graph = "http://127.0.0.1:8103";

        /// <summary>An access token from the token stand-in, by way of 008's GraphToken.</summary>
        public static string GraphToken()
        {
            Host.Driver.Call(Host.Driver.Create("Jallavik.Directory.GraphToken"), "GetToken", new object[] { Settings("graphtoken.json") }, out var all);
            return (string)all[1];
        }

        /// <summary>A stored settings file of the host stand-in.</summary>
        public static string Settings(string name)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return File.ReadAllText(Path.Combine(dir, "stubs", "Host", "settings", name));
        }
    }
}
