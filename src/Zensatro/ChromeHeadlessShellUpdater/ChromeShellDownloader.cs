/*
 * Fetches a Chrome channel listing as JSON and reads its stable version, builds a download URL
 * from a version plus a string chosen by the running OS and architecture, and downloads that build
 * fully into memory. Folder is the shared piece: ResolveDownloadPath calls it, ResolveDownloadUrl
 * goes through ResolveDownloadPath, and RelativeExecutablePath uses it for Mac and Windows. Every
 * fixed string comes from StringDecoder.GetString by number. Both download overloads return a
 * MemoryStream rewound to position zero, which the caller then owns and disposes. On an
 * unsupported OS, Folder throws, and the exception reaches any caller that goes through it.
 */
using StringStore;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Zensatro.ChromeHeadlessShellUpdater
{
    internal class ChromeShellDownloader
    {
        /// <summary>
        /// RelativeExecutablePath switches on these values, with MAC and MAC_ARM sharing one branch
        /// and WIN32 and WIN64 sharing another.
        /// </summary>
        internal enum BrowserPlatform
        {
            LINUX,
            MAC,
            MAC_ARM,
            WIN32,
            WIN64
        }

        internal class Channels
        {
            public ChromeVersion Stable { get; set; }
            public ChromeVersion Beta { get; set; }
            public ChromeVersion Dev { get; set; }
            public ChromeVersion Canary { get; set; }
        }

        internal class ChromeVersion
        {
            public string channel { get; set; }
            public string version { get; set; }
            public string revision { get; set; }
        }

        /// <summary>
        /// Mirrors the JSON body read in GetLatestStableChromeVersion, with property names matching
        /// the JSON keys; only channels.Stable.version is used.
        /// </summary>
        internal class ChromeVersionChannels
        {
            public DateTime timestamp { get; set; }
            public Channels channels { get; set; }
        }

        /// <summary>
        /// The narrower case is tested first: 64-bit Windows before any Windows, and Arm64 macOS
        /// before any macOS, because the broader check would also match it. Any other OS throws a
        /// plain Exception.
        /// </summary>
        internal static string Folder()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                Environment.Is64BitOperatingSystem)
            {
                return StringDecoder.GetString(2026836331);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return StringDecoder.GetString(2026836327);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return StringDecoder.GetString(2026836339);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) &&
                RuntimeInformation.OSArchitecture == Architecture.Arm64)
            {
                return StringDecoder.GetString(2026836289);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return StringDecoder.GetString(2026836305);
            }
            throw new Exception();
        }

        /// <summary>
        /// Waits synchronously on Result for the body, so a failed request arrives wrapped in an
        /// AggregateException.
        /// </summary>
        internal static string GetLatestStableChromeVersion()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                return JsonConvert.DeserializeObject<ChromeVersionChannels>(
                    httpClient.GetStringAsync(StringDecoder.GetString(2026836399)).Result
                ).channels.Stable.version;
            }
        }

        /// <summary>
        /// Places one separator string after baseUrl and the same separator between the path
        /// segments. For segments a, b and c with separator s, the result is baseUrl + s + a + s +
        /// b + s + c.
        /// </summary>
        internal static string ResolveDownloadUrl(string buildId, string baseUrl = "https://storage.googleapis.com/chrome-for-testing-public")
        {
            return baseUrl + StringDecoder.GetString(2026836425) + string.Join(StringDecoder.GetString(2026836425), ResolveDownloadPath(buildId));
        }

        /// <summary>
        /// The three segments are the build id, the Folder value, and that value wrapped between
        /// two decoded strings, so Folder runs twice per call.
        /// </summary>
        internal static string[] ResolveDownloadPath(string buildId)
        {
            return new string[] {
                buildId,
                Folder(),
                StringDecoder.GetString(2026836417) + Folder() + StringDecoder.GetString(2026836014)
            };
        }

        /// <summary>
        /// Buffers the whole body before returning, passing a decoded base that replaces the
        /// default one. GetStreamAsync throws HttpRequestException on a non-success status.
        /// </summary>
        internal static async Task<Stream> DownloadChromeShellAsync(string version)
        {
            string url = ResolveDownloadUrl(version, StringDecoder.GetString(2026836268));
            using (HttpClient httpClient = new HttpClient())
            {
                MemoryStream memoryStream = new MemoryStream();
                using (Stream responseStream = await httpClient.GetStreamAsync(url))
                {
                    await responseStream.CopyToAsync(memoryStream);
                }
                // Rewinds the stream so the caller reads from the start rather than from the end
                // the copy left behind.
                memoryStream.Position = 0;
                return memoryStream;
            }
        }

        /// <summary>
        /// A call that passes only a version binds to the overload above, because C# prefers the
        /// candidate that needs no omitted optional parameter.
        /// </summary>
        internal static async Task<Stream> DownloadChromeShellAsync(string version, IProgress<float> progress = null)
        {
            string url = ResolveDownloadUrl(version, StringDecoder.GetString(2026836268));
            using (HttpClient httpClient = new HttpClient())
            {
                MemoryStream memoryStream = new MemoryStream();
                // ResponseHeadersRead returns once the headers arrive, so the content length is
                // known before the body streams.
                using (HttpResponseMessage response = await httpClient.GetAsync(
                    url,
                    HttpCompletionOption.ResponseHeadersRead
                ))
                {
                    response.EnsureSuccessStatusCode();
                    long? contentLength = response.Content.Headers.ContentLength;
                    using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                    {
                        // Without a reporter or a Content-Length no fraction can be computed, so
                        // the body is copied in one go and nothing is reported.
                        if (progress == null || !contentLength.HasValue)
                        {
                            await responseStream.CopyToAsync(memoryStream);
                        }
                        else
                        {
                            byte[] buffer = new byte[8192];
                            long totalRead = 0L;
                            int bytes;
                            while ((bytes = await responseStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(continueOnCapturedContext: false)) != 0)
                            {
                                await memoryStream.WriteAsync(buffer, 0, bytes).ConfigureAwait(continueOnCapturedContext: false);
                                totalRead += bytes;
                                // Reports the fraction read so far; for example, 8192 of 16384
                                // bytes gives 0.5.
                                progress?.Report((float)totalRead / contentLength.Value);
                            }
                            // Reports a final 1 after the end of the stream, even if the last
                            // fraction already reached it.
                            progress.Report(1f);
                        }
                        memoryStream.Position = 0;
                        return memoryStream;
                    }
                }
            }
        }

        /// <summary>
        /// The Mac and Windows paths prefix the Folder value for the running machine, while the
        /// Linux path joins two fixed strings.
        /// </summary>
        internal static string RelativeExecutablePath(BrowserPlatform platform, string buildId)
        {
            switch (platform)
            {
                case BrowserPlatform.MAC:
                case BrowserPlatform.MAC_ARM:
                    return Path.Combine(StringDecoder.GetString(2026836417) + Folder(), StringDecoder.GetString(2026836025));
                case BrowserPlatform.LINUX:
                    return Path.Combine(StringDecoder.GetString(2026835973), StringDecoder.GetString(2026836025));
                case BrowserPlatform.WIN32:
                case BrowserPlatform.WIN64:
                    return Path.Combine(StringDecoder.GetString(2026836417) + Folder(), StringDecoder.GetString(2026836089));
                default:
                    // Reached by values outside the enum, such as an integer cast to
                    // BrowserPlatform.
                    throw new ArgumentOutOfRangeException(StringDecoder.GetString(2026836057), platform, null);
            }
        }
    }
}
