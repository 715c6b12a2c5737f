/*
 * Maps file names to paths under the user's documents folder, creating the needed directories, and
 * offers small checks and deletes for those files. Log and database files go into the Logs and
 * Databases subfolders through GetLocalFilename. Catalog files go under the configured
 * DatabaseRoot, and CleansePath replaces characters in their paths. AppOptions is read from
 * Startup.ServiceProvider once, when the class is first used.
 */
using GARLEREX.HuntTag.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Text;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// This is resolved during type initialisation, so Startup.ServiceProvider must be built
        /// before any FileHelper member is used. GetService returns null if AppOptions isn't
        /// registered.
        /// </summary>
        private static readonly AppOptions _appOptions = Startup.ServiceProvider.GetService<AppOptions>();
        public static string GetLogFilename(string filename)
        {
            return GetLocalFilename("Logs", filename);
        }


        public static string GetLocalDatabaseFilename(string filename)
        {
            return GetLocalFilename("Databases", filename);
        }

        /// <summary>
        /// The allowed characters are slash, hyphen, dot, ASCII letters and digits.
        /// </summary>
        private static readonly string validChars = "//-.ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        /// <summary>
        /// Every other character, including backslash, colon and space, becomes an underscore and
        /// the length is kept, e.g. "My Tags:1.db" becomes "My_Tags_1.db". A null path throws.
        /// </summary>
        public static string CleansePath(string path)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char a in path.ToCharArray())
            {
                if (validChars.IndexOf(a) < 0)
                {
                    sb.Append("_");
                }
                else 
                {
                    sb.Append(a);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lower-cases the relative name, joins it to the documents folder and DatabaseRoot, then
        /// cleanses the whole result, root included. The returned path therefore holds only
        /// validChars characters.
        /// </summary>
        public static string GetActualLocalCatalogFilename(string relativeFilename)
        {
            if (!Directory.Exists(Path.Combine(RootDirectory(), _appOptions.DatabaseRoot)))
            {
                Directory.CreateDirectory(Path.Combine(RootDirectory(), _appOptions.DatabaseRoot));
            }

            relativeFilename = relativeFilename.ToLower();
            string filename = CleansePath(Path.Combine(RootDirectory(), _appOptions.DatabaseRoot, relativeFilename));
            string path = Path.GetDirectoryName(filename);
            path = CleansePath(path);
            relativeFilename = CleansePath(relativeFilename);

            // A failed CreateDirectory is swallowed, so callers get the path even when its folder
            // doesn't exist.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {

                }
            }
            return filename;
        }

        internal static void DeleteFile(string filename)
        {
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
        }

        public static void DeleteDatabase(string databaseFilename)
        {
            RemoveFile(databaseFilename);
        }

        /// <summary>
        /// File.OpenRead sits outside the try, so a missing or locked file throws to the caller
        /// rather than returning true.
        /// </summary>
        public static bool IsFileEmpty(string filename)
        {
            var stream = File.OpenRead(filename);
            try
            {
                return stream.Length == 0;
            }
            catch
            {
                return true;
            }
            finally
            {
                stream.Close();
            }
        }

        public static bool FileExists(string filename)
        {
            return LocalFilenameDirectoryExists(filename) && File.Exists(filename);
        }

        public static bool LocalFilenameDirectoryExists(string filename)
        {
            return Directory.Exists(Path.GetDirectoryName(filename));
        }

        private static void RemoveFile(string filename)
        {
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
        }

        private static void RemovePath(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        private static string RootDirectory()
        {
            // MyDocuments is the base of every path built here.
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        private static string GetLocalFilename(string path, string filename)
        {
            // For example, "a/b.log" under Logs gives Logs/a/b.log.
            string actualPath = System.IO.Path.GetDirectoryName(filename);
            string actualFilename = System.IO.Path.GetFileName(filename);

            string localPath = Path.Combine(RootDirectory(), path, actualPath);
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }

            return Path.Combine(localPath, actualFilename);
        }

        /// <summary>
        /// Works like GetLocalFilename for a folder: it returns the documents path for path,
        /// creating it if needed.
        /// </summary>
        private static string GetLocalPath(string path)
        {
            string localPath = Path.Combine(RootDirectory(), path);
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }
            return localPath;
        }
    }
}
