using System;
using System.IO;
using Environment = System.Environment;

namespace GARLEREX.HuntTag.Helpers
{
    public class StorageHelper
    {
        /// <summary>
        /// Returns a per-customer path such as "42_customer.db3" for customer 42; zero or negative
        /// ids use the shared "customer.db3".
        /// </summary>
        public static string GetLocalDatabaseFilename(int customerId)
        {
            var databaseFilename = "customer.db3";
            var newDatabaseFilename = databaseFilename;
            // File path on Android is /data/User/0/{package.name}/files/
            var localDatabaseFilename = FileHelper.GetLocalDatabaseFilename(databaseFilename);

            if (customerId > 0)
            {
                // New database filename format, supports a single device to have database items that different customer can use/access.  Historically we have issues with customers
                // logging in to various apps and inadvertlently using another customers credentials to login. This new filename format will allow the app to open up someones database that they have
                // used to open the app previously.
                newDatabaseFilename = string.Format("{0}_{1}", customerId, databaseFilename);
            }

            var filePath = FileHelper.GetLocalDatabaseFilename(newDatabaseFilename);
            // A legacy shared file is moved once to the first customer path requested, and only if
            // that target does not already exist, so the move never overwrites data; later
            // customers start without it.
            if (File.Exists(localDatabaseFilename) && !File.Exists(filePath))
            {
                File.Move(localDatabaseFilename, filePath);
            }

            return filePath;
        }

        public static string GetLocalLogDatabaseFilename()
        {
            var logFilename = "log.db";

            // File path on Android is data/data/{package.name}/files/
            return FileHelper.GetLogFilename(logFilename);
        }

        public static string GetLocalLogDatabasePath()
        {
            // Only the folder is used, so the file name passed in just has to resolve into the log
            // directory.
            return System.IO.Path.GetDirectoryName(FileHelper.GetLogFilename("log.db"));
        }

        public static string GetLocalDatabasePath()
        {
            return System.IO.Path.GetDirectoryName(FileHelper.GetLocalDatabaseFilename("customer.db3"));
        }

        public static string GetLocalLogPath()
        {
            // The placeholder name exists only so the directory of log files can be taken from a
            // full path.
            return System.IO.Path.GetDirectoryName(FileHelper.GetLogFilename("dummyfile.txt"));
        }
    }


}
