/*
 * Static utilities used across the library: machine name and IPv4 lookup for the local host, and
 * JSON serialization with either System.Text.Json or Newtonsoft.Json. They also cover lenient
 * string-to-bool parsing, whitespace formatting, embedded resource reading, a deliberate exception
 * and an assembly file timestamp. The methods are independent and share no state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json;

namespace GARLEREX.Library.Helpers
{
    public static class GeneralHelper
    {
        /// <summary>
        /// Hyphens become underscores, so "WEB-01" becomes "WEB_01".
        /// </summary>
        public static string CleanMachineName => Environment.MachineName.Replace("-", "_");

        public static string IPv4Address()
        {
            // Resolving the empty host name looks up the local machine. The first IPv4 entry wins,
            // and the method returns an empty string when the host has none.
            var address = Array.Find(Dns.GetHostEntry(String.Empty).AddressList,
                    a => a.AddressFamily == AddressFamily.InterNetwork);

            return address?.ToString() ?? String.Empty;
        }

        public static string JsonStringify(object o)
        {
            var options = new JsonSerializerOptions()
            {
                WriteIndented = true
            };

            var json =  System.Text.Json.JsonSerializer.Serialize(o, options);

            // The leading newline puts the indented JSON on its own line when it is appended to a
            // log message.
            return Environment.NewLine + json; 
        }

        /// <summary>
        /// An extension method on any object. A null object gives the bare text "null" without the
        /// leading newline. Settings passed in replace the defaults entirely, so reference loops
        /// are ignored only when no settings are given.
        /// </summary>
        public static string NewtonsoftJsonStringify(this object o, Formatting formatting = Formatting.None, JsonSerializerSettings jsonSerializerSettings = null)
        {
            if (o == null)
                return "null";

            jsonSerializerSettings ??= new JsonSerializerSettings {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            var json = JsonConvert.SerializeObject(o, formatting, jsonSerializerSettings);
            return Environment.NewLine + json; 
        }

        /// <summary>
        /// Parses the text and re-serializes it with indentation. Malformed JSON throws from
        /// JsonConvert.
        /// </summary>
        public static string FormattedJson(string json)
        {
            var parsedJson = JsonConvert.DeserializeObject(json);
            return JsonConvert.SerializeObject(parsedJson, Formatting.Indented);
        }

        public static bool ToBool(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // bool.TryParse accepts "true" and "false" in any case. Otherwise only "yes", in any
            // case, gives true, so "1" or "no" give false.
            if (bool.TryParse(value, out var result))
                return result;
            else
                return value.ToLowerInvariant() == "yes" ? true : false;
        }

        /// <summary>
        /// Newlines always come before tabs, so (2, 1) gives two newlines then one tab. Zero or
        /// negative counts add nothing. Without arguments it gives one newline and no tab.
        /// </summary>
        public static string FormatWithNewLineTabs(int newLineCount = 1, int tabCount = 0)
        {
            var stb = new StringBuilder();
            for (var i = 0; i < newLineCount; i++)
            {
                stb.Append(Environment.NewLine);
            }
            for (var i = 0; i < tabCount; i++)
            {
                stb.Append("\t");
            }
            return stb.ToString();
        }

        public static void LogResources<T>()
        {
            var assembly = typeof(T).GetTypeInfo().Assembly;
            foreach (var resource in assembly.GetManifestResourceNames())
            {
            }
        }

        public static Stream GetStreamFromResource(Assembly executingAssembly, string resourceName)
        {
            // Returns null when no resource has that name. The caller owns the stream and must
            // dispose it.
            return executingAssembly.GetManifestResourceStream(resourceName);
        }

        public static string GetFileFromResource(Assembly executingAssembly, string resourceName)
        {
            using var stream = executingAssembly.GetManifestResourceStream(resourceName);
            // A missing resource gives a zero-length buffer, so the method returns an empty
            // string. Trim drops the trailing newline the note below mentions.
            byte[] bytes = new byte[stream != null ? stream.Length : 0];
            stream?.Read(bytes);

            // Note: EOF line exists
            return Encoding.Default.GetString(bytes).Trim();
        }

        public static int ForceException()
        {
            var num = 10;
            var zero = 0;
            // Integer division by a zero held in a variable throws DivideByZeroException, so the
            // method never returns a value.
            return num / zero;
        }

        /// <summary>
        /// (GetAssemblyCreateTimeUTC(Assembly.GetExecutingAssembly())
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns>DateTime</returns>
        public static DateTime GetAssemblyCreateTimeUTC(Assembly assembly)
        {
            // Reads the file system creation time of the file the assembly was loaded from.
            return File.GetCreationTimeUtc(assembly.Location);
        }
    }
}
