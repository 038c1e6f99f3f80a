using System;
using System.Diagnostics;
using System.IO;

namespace AudioSuite.Tests
{
    /// <summary>Where the checkout and its built programs are, and a way to run one of them under Mono.</summary>
    public static class TestPaths
    {
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "AudioSuite.sln"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "audiosuite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts an exe under Mono with MONO_IOMAP=all, as the README starts the programs.</summary>
        public static Process StartMono(string exe, string arguments, string workingDir = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDir ?? Path.GetDirectoryName(exe)
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            var p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }
    }
}
