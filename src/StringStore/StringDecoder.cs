// Stand-in for the updater's hidden string store. The real decoder and its encoded strings are not
// part of this source, and none of them is decoded or written here: this returns the string that
// the JSON settings file named by the environment variable STRINGSTORE gives for an id
// ({ "2026836399": "..." }), and the empty string when there is no such file or id.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace StringStore
{
    internal static class StringDecoder
    {
        private static readonly Dictionary<string, string> Strings = Load();

        internal static string GetString(int id)
        {
            return Strings.TryGetValue(id.ToString(), out string value) ? value : string.Empty;
        }

        private static Dictionary<string, string> Load()
        {
            string path = Environment.GetEnvironmentVariable("STRINGSTORE");
            if (string.IsNullOrEmpty(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
        }
    }
}
