using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChromeHeadlessShellUpdater.Tests
{
    /// <summary>
    /// The built updater run as a user runs it: in a pseudo-terminal made by script(1), since the
    /// menu reads keys with Console.ReadKey, from a copy of its build output in a fresh temporary
    /// folder, since it makes its shell folders beside itself. Every test runs one at a time, as
    /// the updater downloads to one fixed temporary path.
    /// </summary>
    internal sealed class UpdaterSession : IDisposable
    {
        private static readonly string[] BuildOutput =
        {
            "ChromeHeadlessShellUpdater.dll",
            "ChromeHeadlessShellUpdater.deps.json",
            "ChromeHeadlessShellUpdater.runtimeconfig.json",
            "Newtonsoft.Json.dll"
        };

        private readonly StringBuilder output = new StringBuilder();
        private readonly Process process;
        private int seen;

        public string Folder { get; } = Directory.CreateTempSubdirectory("updater-").FullName;

        public UpdaterSession(string stringStore = null)
        {
            foreach (string file in BuildOutput)
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(Folder, file));
            }
            ProcessStartInfo start = new ProcessStartInfo("script")
            {
                ArgumentList = { "-qfec", "dotnet " + Path.Combine(Folder, "ChromeHeadlessShellUpdater.dll"), "/dev/null" },
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment.Remove("STRINGSTORE");
            if (stringStore != null)
            {
                start.Environment["STRINGSTORE"] = stringStore;
            }
            process = Process.Start(start);
            Task.Run(() =>
            {
                char[] buffer = new char[4096];
                int read;
                while ((read = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (output) output.Append(buffer, 0, read);
                }
            });
            Expect("4 - Quit");
        }

        /// <summary>Waits until the updater has printed the text after what was expected before, and returns all it printed in between.</summary>
        public string Expect(string text)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                lock (output)
                {
                    string all = output.ToString();
                    int at = all.IndexOf(text, seen, StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        string between = all.Substring(seen, at + text.Length - seen);
                        seen = at + text.Length;
                        return between;
                    }
                    if (clock.Elapsed > TimeSpan.FromSeconds(60))
                    {
                        throw new TimeoutException("The updater did not print \"" + text + "\". It printed:\n" + all.Substring(seen));
                    }
                }
                Task.Delay(50).Wait();
            }
        }

        /// <summary>Presses a key, then waits for the menu that follows it.</summary>
        public string Choose(char key, string until = "4 - Quit")
        {
            Press(key);
            return Expect(until);
        }

        public void Press(char key)
        {
            process.StandardInput.Write(key);
            process.StandardInput.Flush();
        }

        public bool Exited() => process.WaitForExit(TimeSpan.FromSeconds(30));

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(entireProcessTree: true);
            process.WaitForExit();
            Directory.Delete(Folder, recursive: true);
        }
    }
}
