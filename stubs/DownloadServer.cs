// Stand-in for the two servers that the updater calls, which these machines cannot reach: the
// version feed and the archive server. Each archive it serves holds a stand-in for the headless
// shell too, a browser that is not rebuilt: a shell script that prints the version of its archive.
// Start: dotnet run --project stubs -- <port> <version>; it listens on http://127.0.0.1:<port>/
// until it is stopped, and serves <version> as the latest stable one.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;

string prefix = "http://127.0.0.1:" + args[0] + "/";
string version = args[1];
HttpListener listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("Listening on " + prefix + " with version " + version);

while (true)
{
    HttpListenerContext context = listener.GetContext();
    string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
    bool get = context.Request.HttpMethod == "GET";
    byte[] body = Array.Empty<byte>();
    if (get && path is ["versions.json"])
    {
        body = JsonSerializer.SerializeToUtf8Bytes(new
        {
            timestamp = DateTime.UtcNow,
            channels = new { Stable = new { channel = "Stable", version, revision = "0" } }
        });
    }
    else if (get && path is ["download", string archiveVersion, string folder, _])
    {
        body = Archive(archiveVersion, folder);
    }
    else
    {
        context.Response.StatusCode = 404;
    }
    context.Response.ContentLength64 = body.Length;
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}

// A zip archive with one executable, chrome-headless-shell-<folder>/chrome-headless-shell.exe.
static byte[] Archive(string version, string folder)
{
    using MemoryStream memory = new MemoryStream();
    using (ZipArchive zip = new ZipArchive(memory, ZipArchiveMode.Create))
    {
        ZipArchiveEntry entry = zip.CreateEntry("chrome-headless-shell-" + folder + "/chrome-headless-shell.exe");
        // A regular file (0100000) with mode 0755, in the Unix half of the external attributes.
        entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
        using StreamWriter writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
        writer.Write("#!/bin/sh\necho 'Chrome Headless Shell " + version + "'\n");
    }
    return memory.ToArray();
}
