/*
 * Drives the updater's menu with no STRINGSTORE set, so the string lookup finds no feed address
 * and no server is needed. Each test starts a fresh UpdaterSession in its own temporary folder,
 * presses one menu key, then checks both the text printed up to the next menu and the folders left
 * behind.
 */
using System.IO;
using Xunit;

namespace ChromeHeadlessShellUpdater.Tests
{
    /// <summary>The menu with no STRINGSTORE: no feed address, so the latest version is unknown.</summary>
    public class MenuTests
    {
        [Fact]
        public void FourOrEscapeQuits()
        {
            // Each key gets its own session, because after a quit the process has ended and cannot
            // take another key.
            foreach (char key in new[] { '4', '\u001b' })
            {
                using (UpdaterSession updater = new UpdaterSession())
                {
                    updater.Press(key);
                    // Exited waits up to 30 seconds; the message gives the key's code because
                    // escape has no visible form.
                    Assert.True(updater.Exited(), "the updater still runs after key " + (int)key);
                }
            }
        }

        [Fact]
        public void DisplayWithNoShellAndNoFeedReportsBoth()
        {
            using (UpdaterSession updater = new UpdaterSession())
            {
                // Choose returns everything printed between the previous menu and the next "4 -
                // Quit".
                string shown = updater.Choose('1');

                Assert.Contains("No archived headless shell found.", shown);
                Assert.Contains("No active headless shell found.", shown);
                Assert.Contains("LatestVersion failure", shown);
                Assert.Contains("Latest available version: unknown", shown);
            }
        }

        [Fact]
        public void UpdateWithUnknownVersionAsksNothingAndMakesNoFolder()
        {
            using (UpdaterSession updater = new UpdaterSession())
            {
                string shown = updater.Choose('2');

                Assert.Contains("LatestVersion failure", shown);
                Assert.DoesNotContain("Do you want to continue?", shown);
                // The copied build output is files only, so any directory here would be a shell
                // folder the update made before stopping.
                Assert.Empty(Directory.GetDirectories(updater.Folder));
            }
        }

        [Fact]
        public void RollbackWithNoArchiveLeavesTheActiveShell()
        {
            using (UpdaterSession updater = new UpdaterSession())
            {
                // The folder name the updater treats as the active shell, created by hand so
                // rollback has something to leave alone.
                string active = Path.Combine(updater.Folder, "ChromeHeadlessShell");
                Directory.CreateDirectory(active);
                File.WriteAllText(Path.Combine(active, "Chrome.exe"), "kept");

                string shown = updater.Choose('3');

                Assert.Contains("No archived headless shell found.", shown);
                Assert.DoesNotContain("Do you want to continue?", shown);
                // The one directory left is the one made above, so rollback renamed, removed and
                // added nothing.
                Assert.Equal(new[] { active }, Directory.GetDirectories(updater.Folder));
                Assert.Equal("kept", File.ReadAllText(Path.Combine(active, "Chrome.exe")));
            }
        }
    }
}
