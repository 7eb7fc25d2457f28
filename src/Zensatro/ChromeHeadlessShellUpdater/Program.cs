/*
 * Runs an interactive console menu that shows, installs and rolls back a headless shell kept in
 * three sibling folders next to the executable: active, archived and a temporary update folder.
 * Main fixes those paths once in static fields that the other methods read, then loops on key
 * presses until 4 or Escape. An update downloads a zip to the temp directory, extracts it into the
 * update folder and renames the shell executable. It then moves the active folder to the archived
 * slot and moves the extracted folder into the active slot. A rollback deletes the active folder
 * and copies the archived one back, and versions are read by running each executable with
 * --version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Zensatro.ChromeHeadlessShellUpdater;

internal class Program
{
	/// <summary>
	/// Sentinel value returned by LatestVersion and GetChromeVersion when no version can be read.
	/// Callers detect it with ordinary string equality.
	/// </summary>
	private const string UNKNOWN = "unknown";
	private const string ACTIVE_PATH = "ChromeHeadlessShell";
	private const string ARCHIVED_PATH = "ChromeHeadlessShell_old";
	private const string UPDATE_PATH = "ChromeHeadlessShell_new";
	/// <summary>
	/// Name of the executable inside the downloaded package. The update renames it to CHROME_NAME,
	/// and version lookups run only CHROME_NAME, so every installed folder must contain the renamed
	/// file.
	/// </summary>
	private const string SHELL_NAME = "chrome-headless-shell.exe";
	private const string CHROME_NAME = "Chrome.exe";

	/// <summary>
	/// Assigned in Main before any menu action runs. Every property and method below reads these
	/// fields, so they must be set first.
	/// </summary>
	private static string ArchivedPath;
	private static string ActivePath;
	private static string UpdatePath;

	private static void Main(string[] args)
	{
		// The folders are resolved relative to the assembly's own directory, not the current
		// working directory.
		string? location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		ArchivedPath = Path.Combine(path1: location, path2: ARCHIVED_PATH);
		ActivePath = Path.Combine(path1: location, path2: ACTIVE_PATH);
		UpdatePath = Path.Combine(path1: location, path2: UPDATE_PATH);

		Console.WriteLine(value: "");
		Console.WriteLine(value: "Zensatro Chrome Headless Shell Updater");
		Console.WriteLine(value: "");

		while (true)
		{
			Console.WriteLine(value: "Select an option:");
			Console.WriteLine(value: "1 - Display Current Version");
			Console.WriteLine(value: "2 - Update To Latest Version");
			Console.WriteLine(value: "3 - Rollback Version");
			Console.WriteLine(value: "4 - Quit");

			ConsoleKeyInfo key;

			// Keys other than 1–4 and Escape are ignored here. After each action the inner loop
			// breaks, so the outer loop prints the menu again.
			do
			{
				key = Console.ReadKey(intercept: true);

				if (key.Key == ConsoleKey.D1)
				{
					DisplayInfo();
					break;
				}

				if (key.Key == ConsoleKey.D2)
				{
					UpdateChromeHeadlessShell();
					break;
				}

				if (key.Key == ConsoleKey.D3)
				{
					RollbackChromeHeadlessShell();
					break;
				}
			}
			while (key.Key != ConsoleKey.D4 && key.Key != ConsoleKey.Escape);

			// The key still holds D1–D3 after an action, so only 4 or Escape ends the program.
			if (key.Key == ConsoleKey.D4 || key.Key == ConsoleKey.Escape) break;
		}
	}

	/// <summary>
	/// These properties are evaluated on every read, so they reflect the disk after any move or
	/// delete performed earlier in the same call.
	/// </summary>
	private static bool HaveArchivedVersion => Directory.Exists(path: ArchivedPath);
	private static bool HaveActiveVersion => Directory.Exists(path: ActivePath);

	/// <summary>
	/// Each read launches the executable as a new process. Methods that print ActiveVersion several
	/// times therefore start it several times.
	/// </summary>
	private static string? ArchivedVersion => GetChromeVersion(chromeExePath: Path.Combine(path1: ArchivedPath, path2: CHROME_NAME));
	private static string? ActiveVersion => GetChromeVersion(chromeExePath: Path.Combine(path1: ActivePath, path2: CHROME_NAME));

	/// <summary>
	/// On an exception the failure is printed and UNKNOWN is returned, so callers only need to
	/// compare the result with UNKNOWN.
	/// </summary>
	private static string? LatestVersion
    {
        get
        {
        	try { return ChromeShellDownloader.GetLatestStableChromeVersion(); }
        	catch (Exception e) { PrintException(message: "LatestVersion failure", ex: e); }

        	return UNKNOWN;
        }
    }

    private static void DisplayInfo()
	{
		Console.ResetColor();
		Console.WriteLine();
		Console.WriteLine(value: "=== Current Versions ==========");
		Console.WriteLine(value: "This shows the archived, active and latest versions.");
		Console.WriteLine();

		Console.ForegroundColor = ConsoleColor.Cyan;

		if (HaveArchivedVersion)
		{
			Console.WriteLine(value: "Found archived headless shell at: " + ArchivedPath);
			Console.WriteLine(value: "Chrome version: " + ArchivedVersion);
		}
		else
		{
			Console.WriteLine(value: "No archived headless shell found.");
			Console.WriteLine(value: "No previous version available for rollback.");
		}

		Console.WriteLine();

		Console.ForegroundColor = ConsoleColor.Green;

		if (HaveActiveVersion)
		{
			Console.WriteLine(value: "Found active headless shell at: " + ActivePath);
			Console.WriteLine(value: "Chrome version: " + ActiveVersion);
		}
		else
		{
			Console.WriteLine(value: "No active headless shell found.");
			Console.WriteLine(value: "No current version available.");
		}

		Console.WriteLine();

		String? latest = LatestVersion;

		Console.ForegroundColor = ConsoleColor.Yellow;
		Console.WriteLine(value: "Latest available version: " + latest);
		Console.WriteLine();

		// The up-to-date message needs a known latest version, an active folder and exact string
		// equality. For example, active "12.3.4" against latest "12.3.4" prints it, while "12.3.4"
		// against "12.3.5" does not.
		if (latest != UNKNOWN && HaveActiveVersion && ActiveVersion == latest)
		{
			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine(value: "Your Headless Shell is up to date.");
			Console.WriteLine();
		}

		Console.ResetColor();
	}

	/// <summary>
	/// Prints a preview of what will happen to the active and archived folders, asks for
	/// confirmation, then installs synchronously. If the latest version is UNKNOWN, nothing is
	/// shown or done beyond the header.
	/// </summary>
	private static void UpdateChromeHeadlessShell()
	{
		Console.ResetColor();
		Console.WriteLine();
		Console.WriteLine(value: "=== Update ====================");
		Console.WriteLine(value: "This will download the latest Headless Shell.");
		Console.WriteLine();

		String? latest = LatestVersion;

		if (latest != UNKNOWN)
		{
			// There are three previews: no archive (with or without an active folder), archive and
			// active (the archive is replaced by the active folder), and archive only.
			if (!HaveArchivedVersion)
			{
				if (HaveActiveVersion)
				{
					Console.ForegroundColor = ConsoleColor.Cyan;
					Console.WriteLine(value: "There is am existing version " + ActiveVersion + ", and it will be deleted.");
					Console.WriteLine(value: "There is no previously archived version to rollback to.");
					Console.WriteLine(value: "You can rollback to version " + ActiveVersion);
					Console.WriteLine();
					Console.ResetColor();
				}
				else
				{
					Console.ForegroundColor = ConsoleColor.Cyan;
					Console.WriteLine(value: "There are no existing version to rollback to.");
					Console.WriteLine(value: "There is no previously archived version to rollback to.");
					Console.WriteLine(value: "New version version will not be  available to rollback.");
					Console.WriteLine();
					Console.ResetColor();
				}
			}
			else if (HaveActiveVersion)
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine(value: "An existing version will be deleted.");
				Console.WriteLine(value: "Archived version " + ArchivedVersion + " will be replaced by " + ActiveVersion + ".");
				Console.WriteLine(value: "Your current archived version is " + ArchivedVersion);
				Console.WriteLine(value: "You can rollback to version " + ActiveVersion);
				Console.WriteLine();
				Console.ResetColor();
			}
			else
			{
				Console.ForegroundColor = ConsoleColor.Cyan;
				Console.WriteLine(value: "The archived version " + ArchivedVersion + " will be rollback.");
				Console.WriteLine(value: "Your current archived version is " + ArchivedVersion);
				Console.WriteLine(value: "You can rollback to version " + ArchivedVersion);
				Console.WriteLine();
				Console.ResetColor();
			}

			if (HaveActiveVersion)
			{
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine(value: "The new current version " + ActiveVersion + " is " + latest + ".");
				Console.WriteLine(value: "You SHALL ROLLBACK self the new version " + ActiveVersion);
				Console.WriteLine(value: "Your new SHALL ARCHIVE version is " + latest);
				Console.WriteLine();
				Console.ResetColor();
			}
			else
			{
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine(value: "The new current version is " + latest + ", and SHALL BE INSTALLED.");
				Console.WriteLine(value: "However rollback SHALL NOT be available.");
				Console.WriteLine(value: "Your new SHALL ARCHIVE version is " + latest);
				Console.WriteLine();
				Console.ResetColor();
			}

			// This check changes only the message. Answering Y still reinstalls even when the
			// versions match.
			if (HaveActiveVersion && ActiveVersion == latest)
			{
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine(value: "Your Headless Shell is up to date: " + latest + ".");
			}
			else
			{
				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine(value: "Your Headless Shell SHALL BE updated to : " + latest + ".");
			}

			Console.WriteLine();
			Console.ResetColor();
			Console.WriteLine(value: "Do you want to continue? (Y for yes or N for no)");
			Console.WriteLine();

			Boolean proceed = false;
			ConsoleKeyInfo key;

			// Y proceeds, while N or Escape cancels. Any other key is read and ignored.
			do
			{
				key = Console.ReadKey(intercept: true);

				if (key.Key == ConsoleKey.Y)
				{
					proceed = true;
					break;
				}
			}
			while (key.Key != ConsoleKey.N && key.Key != ConsoleKey.Escape);

			if (proceed)
			{
				// Blocks until the install finishes. The returned version is discarded because
				// success or failure has already been printed.
				_ = FetchLatestChromeHeadlessShell();
			}

			Console.WriteLine();

		}

		Console.ResetColor();
	}

	/// <summary>
	/// Restores the archived folder into the active slot after a Y confirmation. The archive itself
	/// is left in place.
	/// </summary>
	private static void RollbackChromeHeadlessShell()
	{
		Console.ResetColor();
		Console.WriteLine();
		Console.WriteLine(value: "=== Rollback ==================");
		Console.WriteLine(value: "This will rollback to your archived previous version.");
		Console.WriteLine();

		if (!HaveArchivedVersion)
		{
			Console.ForegroundColor = ConsoleColor.Red;
			Console.WriteLine(value: "No archived headless shell found.");
			Console.WriteLine(value: "No previous version available for rollback.");
			Console.WriteLine();
			Console.ResetColor();
		}
		else
		{
			if (HaveActiveVersion)
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine(value: "An existing version will be deleted.");
				Console.WriteLine(value: "Current version is " + ActiveVersion + ", and we shall rollback to version " + ArchivedVersion + ".");
				Console.WriteLine(value: "You SHALL ROLLBACK self the new version " + ActiveVersion);
				Console.WriteLine(value: "Your new SHALL ARCHIVE version is " + ArchivedVersion);
			}
			else
			{
				Console.ForegroundColor = ConsoleColor.Green;
				Console.WriteLine(value: "There is no current version active. Weill just rollback.");
				Console.WriteLine(value: "The archived version " + ArchivedVersion + " will be restored.");
				Console.WriteLine(value: "However rollback SHALL NOT be available.");
				Console.WriteLine(value: "Your new SHALL ARCHIVE version is " + ArchivedVersion);
			}

			Console.WriteLine();
			Console.ResetColor();
			Console.WriteLine(value: "Do you want to continue? (Y for yes or N for no)");
			Console.WriteLine();

			Boolean proceed = false;
			ConsoleKeyInfo key;

			do
			{
				key = Console.ReadKey(intercept: true);

				if (key.Key == ConsoleKey.Y)
				{
					proceed = true;
					break;
				}
			}
			while (key.Key != ConsoleKey.N && key.Key != ConsoleKey.Escape);

			if (proceed)
			{

				try
				{
					Console.WriteLine();

					// The archived folder's existence is checked again after confirmation, before
					// anything is deleted.
					if (!HaveArchivedVersion)
					{
						Console.ForegroundColor = ConsoleColor.Red;
						Console.WriteLine(value: "Failure");
						Console.WriteLine(value: "There is no updated package to rollback to.");
						Console.WriteLine();
						Console.ResetColor();
					}
					else
					{
						Console.WriteLine(value: "Removing active version");

						// The active folder is removed first because CopyDirectory copies files
						// without overwrite. Copying rather than moving keeps the archive, so the
						// same rollback can be repeated.
						if (HaveActiveVersion) Directory.Delete(path: ActivePath, recursive: true);
						CopyDirectory(sourceDir: ArchivedPath, destinationDir: ActivePath, recursive: true);

						Console.WriteLine(value: "  Finished");

						Console.WriteLine();
						Console.ForegroundColor = ConsoleColor.Green;
						Console.WriteLine(value: "Successfully rollback to " + ActiveVersion + " in " + ActivePath);
						Console.WriteLine();
						Console.ResetColor();
					}
				}
				catch (Exception e)
				{
					StringBuilder sb = new StringBuilder();

			    	sb.AppendLine(value: "Can't rollback.");
			    	sb.AppendLine(value: "For any reason please install the update manually.");
			    	sb.AppendLine(value: "Or contact us at");
			    	sb.AppendLine(value: "support@vendor.example,");

					PrintException(message: sb.ToString(), ex: e);
				}
			}
		}

		Console.WriteLine();
		Console.ResetColor();
	}

	/// <summary>
	/// Runs the async install on a thread-pool thread and blocks the console thread until it
	/// completes, returning its result.
	/// </summary>
	[SuppressMessage(category: "Design", checkId: "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
	private static String? FetchLatestChromeHeadlessShell() => Task.Run(function: () => FetchLatestChromeHeadlessShellAsync()).GetAwaiter().GetResult();

	[SuppressMessage(category: "Design", checkId: "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
	private static async Task<String?> FetchLatestChromeHeadlessShellAsync()
	{
		try
		{
			Console.ResetColor();

			// A leftover update folder is removed because ZipFile.ExtractToDirectory throws when a
			// file it extracts already exists.
			if (Directory.Exists(UpdatePath)) Directory.Delete(path: UpdatePath, recursive: true);

			String tempPath = Path.Combine(path1: Path.GetTempPath(), path2: "ChromeShell.zip");

			if (File.Exists(tempPath)) File.Delete(path: tempPath);

			String? latest = LatestVersion;

			Console.WriteLine();
			Console.WriteLine(value: "Downloading ChromeHeadless Version " + "00000000000000000000000000000000");

			Action<Single> printProgress = delegate(Single s)
			{
		        // Scales a 0..1 fraction to a percentage padded to width 3; for example, 0.42
		        // prints " 42".
		        Int32 r = (Int32)(100 * s);

		        Console.Write(value: String.Format(format: "{0,3}", arg0: r));
		    };

			var progress = new Progress<Single>(handler: printProgress);

			using (FileStream outputStream = new FileStream(
				path: tempPath,
				mode: FileMode.Create,
				access: FileAccess.Write))
			{
				// The download is copied fully into the temp file. The outer using closes that
				// file before ExtractToDirectory opens it.
				using (Stream inputStream = await ChromeShellDownloader.DownloadChromeShellAsync(version: latest, progress: progress))
				{
					await inputStream.CopyToAsync(destination: outputStream);
				}

				outputStream.Dispose();
			}

			Console.WriteLine(value: "  Finished");

			Console.WriteLine(value: "Extracting files from package");

			ZipFile.ExtractToDirectory(sourceArchiveFileName: tempPath, destinationDirectoryName: UpdatePath);

			File.Delete(path: tempPath);

			Console.WriteLine(value: "  Finished");

			// The package extracts into a subfolder whose name comes from
			// ChromeShellDownloader.Folder(). The executable inside it is renamed so
			// GetChromeVersion can find it.
			String extractPath = Path.Combine(path1: UpdatePath, path2: "chrome-headless-shell-" + ChromeShellDownloader.Folder());
			File.Move(
				sourceFileName: Path.Combine(path1: extractPath, path2: SHELL_NAME),
				destFileName: Path.Combine(path1: extractPath, path2: CHROME_NAME));

			// Order matters: Directory.Move fails if the destination exists. So the old archive is
			// deleted, the active folder becomes the archive, and only then is the extracted
			// folder moved into the empty active slot.
			if (HaveActiveVersion)
			{
				Console.WriteLine(value: "Setting aside existing archived version");

				if (Directory.Exists(ArchivedPath)) Directory.Delete(path: ArchivedPath, recursive: true);

				Console.WriteLine(value: "  Finished");

				Console.WriteLine(value: "Moving current version to archived folder");
				if (Directory.Exists(ActivePath)) Directory.Move(sourceDirName: ActivePath, destDirName: ArchivedPath);

				Console.WriteLine(value: "  Finished");
			}

			Console.WriteLine(value: "Activating latest version");

			if (Directory.Exists(extractPath)) Directory.Move(sourceDirName: extractPath, destDirName: ActivePath);
			// After the move, only the outer extraction folder is left, and it is removed here.
			if (Directory.Exists(UpdatePath)) Directory.Delete(path: UpdatePath, recursive: true);

			Console.WriteLine(value: "  Finished");

			Console.WriteLine();
			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine(value: "Successfully installed " + ActiveVersion + " in " + ActivePath);
			Console.ResetColor();

			// This runs the newly activated executable to report its version.
			return ActiveVersion;
    	}
    	catch (Exception e)
    	{
	    	StringBuilder sb = new StringBuilder();

	    	sb.AppendLine(value: "Can't update.");
	    	sb.AppendLine(value: "For any reason please install the update manually.");
	    	sb.AppendLine(value: "Or contact us at");
	    	sb.AppendLine(value: "support@vendor.example,");
	    	sb.AppendLine(value: "and provide the log below.");

			PrintException(message: sb.ToString(), ex: e);
    	}

		return null;
	}
	/// <summary>
	/// Runs the executable with --version and reads standard output line by line, returning the
	/// first match's dotted number. For example, the line "Version 12.3.4" yields "12.3.4". A
	/// missing file or no matching line gives UNKNOWN.
	/// </summary>
	private static String? GetChromeVersion(String chromeExePath)
	{
		try
		{
			if (File.Exists(path: chromeExePath))
			{
				using Process? process = Process.Start(startInfo: new ProcessStartInfo
				{
					FileName = chromeExePath,
					Arguments = "--version",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				});

				String? output;
				Match match = null;

				while (!process.StandardOutput.EndOfStream)
				{
					output = process.StandardOutput.ReadLine();

					// Group 2 is the dotted number. The optional prefix group lets a name before
					// the digits be skipped, but any digit run matches, so the first line
					// containing a digit decides the result.
					Regex regex = new Regex(pattern: @"(Chrome\s+)?(\d+(\.\d+)*)");

					match = regex.Match(input: output);

					if (match.Success) return match.Groups[2].Value;
				}

				process.WaitForExit();
			}
		}
		catch (Exception e) { PrintException(message: "GetChromeVersion failure.", ex: e); }

		return UNKNOWN;
	}

	[SuppressMessage(category: "Design", checkId: "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
	private static void CopyDirectory(String sourceDir, String destinationDir, Boolean recursive)
	{
		DirectoryInfo dir = new DirectoryInfo(path: sourceDir);

		// A missing source throws rather than creating an empty destination.
		if (!dir.Exists) throw new DirectoryNotFoundException(message: "Source directory not found: " + dir.FullName);

		DirectoryInfo[] dirs = dir.GetDirectories();
		Directory.CreateDirectory(path: destinationDir);

		foreach (FileInfo file in dir.GetFiles())
		{
			String temppath = Path.Combine(path1: destinationDir, path2: file.Name);
			file.CopyTo(destFileName: temppath);
		}

		if (recursive)
		{
			foreach (DirectoryInfo subdir in dirs)
			{
				String temppath = Path.Combine(path1: destinationDir, path2: subdir.Name);
				CopyDirectory(sourceDir: subdir.FullName, destinationDir: temppath, recursive: true);
			}
		}
	}

	/// <summary>
	/// Prints a red failure block and skips the message or the exception when it is null. The
	/// exception is printed through its ToString, which includes the type, message and stack trace.
	/// </summary>
	private static void PrintException(String message, Exception ex)
	{
		Console.ForegroundColor = ConsoleColor.Red;
		Console.WriteLine(value: "Failure");
		Console.WriteLine();

		if (message is not null)
		{
			Console.WriteLine(value: message);
			Console.WriteLine();
		}

		if (ex is not null)
		{
			Console.WriteLine(value: "Exception details: " + Environment.NewLine + String.Format(format: "{0}", arg0: ex));
			Console.WriteLine();
		}

		Console.ResetColor();
	}
}
