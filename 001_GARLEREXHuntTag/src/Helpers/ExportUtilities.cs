/*
 * Zips a folder into a timestamped file under the app cache's Export folder, and can delete that
 * folder again.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.IO.Compression;
using Xamarin.Essentials;
using System.Collections.Concurrent;
using GARLEREX.HuntTag.Configuration;
using GARLEREX.HuntTag.Models;

namespace GARLEREX.HuntTag.Helpers
{
    public static class ExportUtilities
    {
        #region "Export Zip"
        public static (bool, string) CompressAndExportFolder(string filenamePrefix, string folderPath)
        {
            string targetFolder = GetTempPath();
            // The name joins the prefix, the device id and local time to the second, e.g. prefix
            // "logs" gives logs-<device id>-<yyyy-MM-dd-HH-mm-ss>.zip.
            string tempFilename = string.Format("{0}-{1}-{2:yyyy-MM-dd-HH-mm-ss}.zip", filenamePrefix, App.UniqueDeviceId, DateTime.Now);

            Directory.CreateDirectory(targetFolder);
            string tempZipFile = Path.Combine(targetFolder, tempFilename);
            // ZipFile.CreateFromDirectory fails if the target file exists, so a zip made in the
            // same second is removed first.
            if (File.Exists(tempZipFile))
            {
                File.Delete(tempZipFile);
            }

            // Create Zip file //
            ZipFile.CreateFromDirectory(folderPath, tempZipFile, System.IO.Compression.CompressionLevel.Fastest, true);

            // The flag is always true; a failure throws out of the method instead.
            return (true, tempZipFile);
        }

        /// <summary>
        /// Deletes the whole Export folder along with every zip in it; errors are ignored.
        /// </summary>
        public static void ClearTempFiles()
        {
            try
            {
                var targetFolder = GetTempPath();
                if (Directory.Exists(targetFolder))
                {
                    Directory.Delete(targetFolder, true);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion "Export Zip"
        private static string GetTempPath() => Path.Combine(FileSystem.CacheDirectory, "Export");
    }
}
