/*
 * Runs display, update and rollback end to end against DownloadServer, started as a child process
 * on port 8765, whose served version is switched between two releases within a test. Serve
 * replaces any running server and waits for its first line, so the updater never queries a port
 * with no listener. Install answers the confirmation and waits for success. VersionOf runs an
 * installed Chrome.exe, a script from the archive that prints its archive's version, to show which
 * release sits in which folder. xUnit makes a new instance per test and calls Dispose afterwards,
 * which stops the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ChromeHeadlessShellUpdater.Tests
{
    /// <summary>
    /// Display, update and rollback against the stand-in feed and archive server on port 8765, with
    /// STRINGSTORE set to stubs/StringStore.json, or to a copy of it with another archive address.
    /// </summary>
    public class StandInTests : IDisposable
    {
        /// <summary>
        /// The release installed first; Second replaces it, so First ends up in the archive folder.
        /// </summary>
        private const string First = "131.0.6778.85";
        private const string Second = "132.0.6834.57";
        private static readonly string StringStore = Path.Combine(AppContext.BaseDirectory, "StringStore.json");

        private Process server;

        private void Serve(string version)
        {
            // Stops any earlier server so the new one can bind port 8765; on the first call server
            // is null and nothing happens.
            Dispose();
            server = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "DownloadServer.dll"), "8765", version })
            {
                RedirectStandardOutput = true
            });
            // The server prints its first line only after listener.Start, so once this returns
            // requests reach it.
            Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            server?.Kill();
            // Waiting for the exit frees the port before a following Serve starts another server.
            server?.WaitForExit();
        }

        private static string VersionOf(UpdaterSession updater, string folder)
        {
            // The updater installs the archive's executable as Chrome.exe; the script ignores
            // --version and prints its fixed text.
            using (Process shell = Process.Start(new ProcessStartInfo(Path.Combine(updater.Folder, folder, "Chrome.exe"), "--version")
            {
                RedirectStandardOutput = true
            }))
            {
                // Reading all output before WaitForExit keeps a full pipe from blocking the child.
                string printed = shell.StandardOutput.ReadToEnd();
                shell.WaitForExit();
                // Trim drops the newline that echo appends.
                return printed.Trim();
            }
        }

        private static void Install(UpdaterSession updater, string version)
        {
            // The first wait stops at the prompt, so Y is pressed only when the updater is reading
            // it.
            updater.Choose('2', "Do you want to continue?");
            updater.Choose('Y', "Successfully installed " + version);
            // Consuming the menu here makes the next Expect start after it.
            updater.Expect("4 - Quit");
        }

        [Fact]
        public void DisplayShowsTheLatestVersionAndWhenTheActiveShellHasIt()
        {
            Serve(First);
            using (UpdaterSession updater = new UpdaterSession(StringStore))
            {
                // No shell is active yet, so the display cannot say it is up to date.
                string before = updater.Choose('1');
                Install(updater, First);
                string after = updater.Choose('1');

                Assert.Contains("Latest available version: " + First, before);
                Assert.DoesNotContain("up to date", before);
                Assert.Contains("Chrome version: " + First, after);
                Assert.Contains("Your Headless Shell is up to date.", after);

                // A shell that prints the word Chrome just before its version.
                File.WriteAllText(Path.Combine(updater.Folder, "ChromeHeadlessShell", "Chrome.exe"), "#!/bin/sh\necho 'Chrome " + First + "'\n");
                // Rerun after the script's output changes to "Chrome <version>", checking that
                // this form is also read as the same version.
                string plain = updater.Choose('1');

                Assert.Contains("Chrome version: " + First, plain);
                Assert.Contains("Your Headless Shell is up to date.", plain);
            }
        }

        [Fact]
        public void UpdateInstallsThenArchivesTheActiveShell()
        {
            Serve(First);
            using (UpdaterSession updater = new UpdaterSession(StringStore))
            {
                Install(updater, First);

                Assert.Equal("Chrome Headless Shell " + First, VersionOf(updater, "ChromeHeadlessShell"));
                // After a first install no temporary _new folder remains and no _old archive
                // exists, since nothing was active before.
                Assert.False(Directory.Exists(Path.Combine(updater.Folder, "ChromeHeadlessShell_new")));
                Assert.False(Directory.Exists(Path.Combine(updater.Folder, "ChromeHeadlessShell_old")));

                Serve(Second);
                Install(updater, Second);

                Assert.Equal("Chrome Headless Shell " + Second, VersionOf(updater, "ChromeHeadlessShell"));
                // The second install moved the previously active shell, still printing First, to
                // the archive folder.
                Assert.Equal("Chrome Headless Shell " + First, VersionOf(updater, "ChromeHeadlessShell_old"));
                Assert.False(Directory.Exists(Path.Combine(updater.Folder, "ChromeHeadlessShell_new")));
            }
        }

        [Fact]
        public void UpdateFromAMissingArchiveFailsOnItsStatus()
        {
            Serve(First);
            string missing = Path.Combine(Path.GetTempPath(), "updater-missing-archive.json");
            // Only the download address changes, so versions.json still answers but the archive
            // request falls outside the server's download path and gets 404.
            File.WriteAllText(missing, File.ReadAllText(StringStore).Replace("8765/download", "8765/missing"));
            using (UpdaterSession updater = new UpdaterSession(missing))
            {
                updater.Choose('2', "Do you want to continue?");
                string shown = updater.Choose('Y');

                // The 404 status is reported and extraction never starts, so no folder is created.
                Assert.Contains("404 (Not Found)", shown);
                Assert.DoesNotContain("Extracting", shown);
                Assert.Empty(Directory.GetDirectories(updater.Folder));
            }
        }

        [Fact]
        public void UpdateAnsweredNoChangesNothing()
        {
            Serve(First);
            using (UpdaterSession updater = new UpdaterSession(StringStore))
            {
                updater.Choose('2', "Do you want to continue?");
                string shown = updater.Choose('N');

                // Answering N returns to the menu before any download.
                Assert.DoesNotContain("Downloading", shown);
                Assert.Empty(Directory.GetDirectories(updater.Folder));
            }
        }

        [Fact]
        public void RollbackRestoresTheArchivedShellAndKeepsTheArchive()
        {
            Serve(First);
            using (UpdaterSession updater = new UpdaterSession(StringStore))
            {
                Install(updater, First);
                Serve(Second);
                Install(updater, Second);

                updater.Choose('3', "Do you want to continue?");
                updater.Choose('Y', "Successfully rollback to " + First);

                Assert.Equal("Chrome Headless Shell " + First, VersionOf(updater, "ChromeHeadlessShell"));
                // The archive still holds First after rollback, so rollback copies it rather than
                // moving it.
                Assert.Equal("Chrome Headless Shell " + First, VersionOf(updater, "ChromeHeadlessShell_old"));
            }
        }
    }
}
