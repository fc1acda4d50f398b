using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ContactShare.Tests
{
    /// <summary>Runs the host as a child process on a phone folder of its own, as a user starts the app.</summary>
    public sealed class Host : IDisposable
    {
        public Host()
        {
            Root = Path.Combine(Path.GetTempPath(), "contactshare-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; private set; }

        /// <summary>Runs the app once with these commands (one a line) and returns what it printed.</summary>
        public string Run(string commands, string startUri = null, string switchOn = null)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"));
            if (startUri != null) info.ArgumentList.Add(startUri);
            info.Environment["PHONE_ROOT"] = Root;
            if (switchOn != null) info.Environment[switchOn] = "1";
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(commands + "\n");
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.DoesNotContain("error:", output);
                Assert.Equal("", errors);
                return output;
            }
        }

        /// <summary>The files on this phone that lie directly in a folder of this name (without case).</summary>
        public string[] FilesIn(string folder)
        {
            return Directory.GetFiles(Root, "*", SearchOption.AllDirectories)
                .Where(f => string.Equals(Path.GetFileName(Path.GetDirectoryName(f)), folder, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f).ToArray();
        }

        /// <summary>A file of the app's isolated storage (or elsewhere on this phone) by its name.</summary>
        public string Find(string name)
        {
            return Directory.GetFiles(Root, name, SearchOption.AllDirectories).SingleOrDefault();
        }

        /// <summary>The last screen that the output shows.</summary>
        public static string LastScreen(string output)
        {
            return output.Substring(output.LastIndexOf("screen: "));
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
