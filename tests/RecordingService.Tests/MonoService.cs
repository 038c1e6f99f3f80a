using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace AudioSuite.Tests
{
    /// <summary>Runs a copy of a Windows service's bin folder under mono-service, as the README starts it.</summary>
    public class MonoService
    {
        public string Dir, Lock;

        /// <summary>Copies binDir to a temp folder, lets edit change its exe.config text, then starts exe there.</summary>
        public static MonoService Start(string binDir, string exe, Func<string, string> editConfig)
        {
            var s = new MonoService { Dir = TestPaths.NewTempDir() };
            s.Lock = Path.Combine(s.Dir, "service.lock");
            foreach (var f in Directory.GetFiles(binDir)) File.Copy(f, Path.Combine(s.Dir, Path.GetFileName(f)));
            string config = Path.Combine(s.Dir, exe + ".config");
            File.WriteAllText(config, editConfig(File.ReadAllText(config)));
            var psi = new ProcessStartInfo("mono-service", $"-l:{s.Lock} -d:{s.Dir} -m:{Path.GetFileName(s.Dir)} {exe}") { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["DISPLAY"] = Environment.GetEnvironmentVariable("DISPLAY") ?? ":99";
            Process.Start(psi).WaitForExit();
            return s;
        }

        public string Log => Directory.Exists(Path.Combine(Dir, "Logs"))
            ? string.Concat(Array.ConvertAll(Directory.GetFiles(Path.Combine(Dir, "Logs")), File.ReadAllText)) : "";

        /// <summary>Waits until the service's log holds text; returns the log.</summary>
        public string WaitForLog(string text, int seconds = 60)
        {
            for (int i = 0; i < seconds * 4 && !Log.Contains(text); i++) Thread.Sleep(250);
            return Log;
        }

        /// <summary>kill &lt;pid in lockfile&gt; (runs OnStop); returns whether the service ended.</summary>
        public bool Stop()
        {
            for (int i = 0; i < 40 && !File.Exists(Lock); i++) Thread.Sleep(250);
            int pid = int.Parse(File.ReadAllText(Lock).Trim());
            // mono-service catches SIGTERM only once it waits for signals; a kill before that ends it without OnStop.
            for (int i = 0; i < 40 && !TermCaught(pid); i++) Thread.Sleep(250);
            Process.Start("kill", pid.ToString()).WaitForExit();
            for (int i = 0; i < 60 && File.Exists(Lock); i++) Thread.Sleep(250); // mono-service removes it on exit
            return !File.Exists(Lock);
        }

        static bool TermCaught(int pid)
        {
            string status = File.Exists($"/proc/{pid}/status") ? File.ReadAllText($"/proc/{pid}/status") : "SigCgt:\t0";
            string mask = status.Substring(status.IndexOf("SigCgt:") + 7).Trim().Split('\n')[0];
            return (Convert.ToUInt64(mask, 16) & (1UL << 14)) != 0; // bit 14: SIGTERM (15)
        }
    }
}
