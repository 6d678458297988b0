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

        /// <summary>Where a stored settings file of the host stand-in lies.</summary>
        public static string SettingsPath(string name)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "Host", "settings", name);
        }

        /// <summary>A stored settings file of the host stand-in.</summary>
        public static string Settings(string name) => File.ReadAllText(SettingsPath(name));

        /// <summary>A program run in a process of its own; what it printed.</summary>
        public static string Run(string program, string arguments)
        {
            var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, arguments)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>A run of the host stand-in in a process of its own; what it printed.</summary>
        public static string RunHost(string arguments) =>
            Run("mono", $"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe")} {arguments}");
    }
}
