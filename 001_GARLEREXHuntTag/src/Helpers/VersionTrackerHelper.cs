/*
 * Builds plain-text diagnostic reports from assembly metadata, Xamarin.Essentials version
 * tracking, device and display data, and the list of loaded assemblies. AppInformation and
 * LogVersionTrackerInformation are the two combined reports, and each is assembled from the
 * smaller section builders appended line by line. LogAssemblyInfo finds the app assembly by a
 * case-insensitive name prefix and, on Android, takes its build date from an embedded text
 * resource instead of the assembly file time. Assembly listings all go through
 * InternalGetAssemblies, which sorts by full name and can filter by prefix and add start and end
 * marker lines. No state is kept between calls.
 */
using System.Linq;
using GARLEREX.Library.Helpers;
using Xamarin.Essentials;

namespace GARLEREX.HuntTag.Helpers
{
    public static class VersionTrackerHelper
    {
        /// <summary>
        /// Combined report: assembly details, current version and build, the GARLEREX assemblies,
        /// then display data. A null section becomes an empty line.
        /// </summary>
        public static string AppInformation()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(LogAssemblyInfo() ?? "");
            sb.AppendLine("Version: " + VersionTracking.CurrentVersion);
            sb.AppendLine("Build: " + VersionTracking.CurrentBuild);
            sb.AppendLine(string.Empty);
            sb.AppendLine(LogGARLEREXAssemblies() ?? "");
            sb.AppendLine(GetDisplayInfo() ?? "");

            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string, not null, when no loaded assembly's full name starts with
        /// GARLEREX.HuntTag in any letter case; otherwise it returns one labelled line per
        /// attribute, then the version, the build date and the device block.
        /// </summary>
        public static string LogAssemblyInfo()
        {
            var ver = AppInfo.VersionString;
            var asmb  = GetAssembly("GARLEREX.HuntTag");
            if (asmb != null)
            {
                var ai = new AssemblyInfo(asmb);
                // The default date is the helper's creation time with a UTC suffix, and Android
                // replaces it with the embedded text, which carries its own time-zone suffix.
                var buildDate = $"{GeneralHelper.GetAssemblyCreateTimeUTC(asmb)} UTC";
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    buildDate = GetAndroidBuildDate();
                }

                var sb = new System.Text.StringBuilder();
                sb.AppendLine("Company: " + ai.Company);
                sb.AppendLine("Copyright: " + ai.Copyright);
                sb.AppendLine("Version: " + ver);
                sb.AppendLine("AssemblyVersion: " + ai.AssemblyVersion);
                sb.AppendLine("Product: " + ai.Product);
                sb.AppendLine("Trademark: " + ai.Trademark);
                sb.AppendLine("Build Date: " + buildDate);
                // GetDeviceInfo joins seven fields with GeneralHelper.FormatWithNewLineTabs(1), so
                // all of them follow this single label.
                sb.AppendLine("Device Info: " + GetDeviceInfo());

                return sb.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the whole embedded resource from the executing assembly and decodes it with
        /// Encoding.Default; if the helper returns null the text is NOT FOUND, and the suffix is
        /// added in either case, giving "NOT FOUND Arizona Time".
        /// </summary>
        public static string GetAndroidBuildDate()
        {
            // A using declaration accepts a null stream and disposes a non-null one when the
            // method exits.
            using var fileStream = GeneralHelper.GetStreamFromResource(System.Reflection.Assembly.GetExecutingAssembly(), "GARLEREX.HuntTag.android_builddate.txt");
            var retVal = "NOT FOUND";
            if (fileStream != null)
            {
                // The buffer is sized from Length, so the stream must report its length;
                // ReadExactly throws EndOfStreamException if fewer bytes arrive.
                var bytes = new byte[fileStream.Length];
                fileStream.ReadExactly(bytes, 0, (int)fileStream.Length);
                retVal = System.Text.Encoding.Default.GetString(bytes);
            }

            return $"{retVal} Arizona Time";
        }

        /// <summary>
        /// An empty filter selects every loaded assembly, and the list is framed by the START and
        /// END marker lines.
        /// </summary>
        public static string LogAssemblies()
        {
            return InternalGetAssemblies(string.Empty, true);
        }

        /// <summary>
        /// Lists only assemblies whose full name starts with "GARLEREX.", compared
        /// case-sensitively, with no markers.
        /// </summary>
        public static string LogGARLEREXAssemblies()
        {
            return InternalGetAssemblies("GARLEREX.");
        }

        /// <summary>
        /// Reads every VersionTracking value first, then writes the assembly block, the device
        /// line, the launch flags and the versions, then one line per history entry, and ends with
        /// the full marked assembly list.
        /// </summary>
        public static string LogVersionTrackerInformation()
        {
            var isFirstLaunchEver = VersionTracking.IsFirstLaunchEver;
            var isFirstLaunchForCurrentVersion = VersionTracking.IsFirstLaunchForCurrentVersion;
            var isFirstLaunchForCurrentBuild = VersionTracking.IsFirstLaunchForCurrentBuild;
            var currentVersion = VersionTracking.CurrentVersion;
            var currentBuild = VersionTracking.CurrentBuild;
            var previousVersion = VersionTracking.PreviousVersion;
            var previousBuild = VersionTracking.PreviousBuild;
            var firstInstalledVersion = VersionTracking.FirstInstalledVersion;
            var firstInstalledBuild = VersionTracking.FirstInstalledBuild;
            var versionHistory = VersionTracking.VersionHistory;
            var buildHistory = VersionTracking.BuildHistory;

            var sb = new System.Text.StringBuilder();
            // The output of FormatWithNewLineTabs(2) goes before this block, is added again on its
            // own, and goes before the assembly list, separating the sections.
            sb.AppendLine(GeneralHelper.FormatWithNewLineTabs(2) + LogAssemblyInfo());
            sb.AppendLine("Device Info " + MagicValues.UniqueDeviceInfo);
            sb.AppendLine($"Is First Launch: {isFirstLaunchEver}");
            sb.AppendLine($"Is First Launch For CurrentVersion: {isFirstLaunchForCurrentVersion}");
            sb.AppendLine($"Is First Launch For CurrentBuild: {isFirstLaunchForCurrentBuild}");
            sb.AppendLine("Current Version: " + currentVersion);
            sb.AppendLine("Current Build: " + currentBuild);
            sb.AppendLine("Previous Version: " + previousVersion);
            sb.AppendLine("Previous Build: " + previousBuild);
            sb.AppendLine("First Installed Version: " + firstInstalledVersion);
            sb.AppendLine("First Installed Build: " + firstInstalledBuild);
            sb.AppendLine(GeneralHelper.FormatWithNewLineTabs(2));
            // An empty history adds no lines.
            foreach (var ver in versionHistory)
            {
                sb.AppendLine("Version Run History: " + ver);
            }
            foreach (var build in buildHistory)
            {
                sb.AppendLine("Build Run History: " + build);
            }
            sb.AppendLine(GeneralHelper.FormatWithNewLineTabs(2) + LogAssemblies());

            return sb.ToString();
        }

        /// <summary>
        /// Writes five name and value pairs, each followed by FormatWithNewLineTabs(1), the last
        /// one included, so the text ends with that separator; nameof gives the labels
        /// DisplayOrientation and DisplayRotation.
        /// </summary>
        private static string GetDisplayInfo()
        {
            return $"{nameof(DisplayOrientation)}: {DisplayInfoHelper.Orientation}{GeneralHelper.FormatWithNewLineTabs(1)}" +
$"{nameof(DisplayRotation)}: {DisplayInfoHelper.Rotation}{GeneralHelper.FormatWithNewLineTabs(1)}" +
$"Width: {DisplayInfoHelper.Width}{GeneralHelper.FormatWithNewLineTabs(1)}" +
$"Height: {DisplayInfoHelper.Height}{GeneralHelper.FormatWithNewLineTabs(1)}" +
$"Density: {DisplayInfoHelper.Density}{GeneralHelper.FormatWithNewLineTabs(1)}";
        }

        /// <summary>
        /// Uses the same layout as GetDisplayInfo with seven pairs; nameof(DeviceInfo.Platform)
        /// yields just "Platform".
        /// </summary>
        private static string GetDeviceInfo()
        {
            var model = DeviceInfo.Model;
            var manufacturer = DeviceInfo.Manufacturer;
            var name = DeviceInfo.Name;
            var versionString = DeviceInfo.VersionString;
            var platform = DeviceInfo.Platform;
            var idiom = DeviceInfo.Idiom;
            var deviceType = DeviceInfo.DeviceType;

            return "Model: " + model + GeneralHelper.FormatWithNewLineTabs(1) +
                   "Manufacturer: " + manufacturer + GeneralHelper.FormatWithNewLineTabs(1) +
                   "Name: " + name + GeneralHelper.FormatWithNewLineTabs(1) +
                   "VersionString: " + versionString + GeneralHelper.FormatWithNewLineTabs(1) +
                   $"{nameof(DeviceInfo.Platform)}: {platform}{GeneralHelper.FormatWithNewLineTabs(1)}" +
                   $"{nameof(DeviceInfo.Idiom)}: {idiom}{GeneralHelper.FormatWithNewLineTabs(1)}" +
                   $"{nameof(DeviceInfo.DeviceType)}: {deviceType}{GeneralHelper.FormatWithNewLineTabs(1)}";
        }

        /// <summary>
        /// Lower-cases both sides with the invariant culture for a case-insensitive prefix match
        /// and returns the first match in GetAssemblies order, or null. Any name that begins with
        /// the argument matches, so GARLEREX.HuntTag would also match a longer name such as
        /// GARLEREX.HuntTag.X if that one comes first.
        /// </summary>
        private static System.Reflection.Assembly GetAssembly(string name)
        {
            return System.AppDomain.CurrentDomain.GetAssemblies().Where(w => w.FullName.ToLowerInvariant().StartsWith(name.ToLowerInvariant())).FirstOrDefault();
        }

        /// <summary>
        /// An empty filter takes the unfiltered branch; a non-empty filter uses the default
        /// StartsWith, which is case-sensitive and culture-sensitive. Both branches sort by
        /// FullName, and the shared IOrderedEnumerable type holds either result.
        /// </summary>
        private static string InternalGetAssemblies(string filter = "", bool logStartEnd = false)
        {
            var sb = new System.Text.StringBuilder();
            System.Linq.IOrderedEnumerable<System.Reflection.Assembly> asmbs;
            if (filter == string.Empty)
            {
                asmbs = System.AppDomain.CurrentDomain.GetAssemblies().OrderBy(o => o.FullName);
            }
            else
            {
                asmbs = System.AppDomain.CurrentDomain.GetAssemblies().Where(w => w.FullName.StartsWith(filter)).OrderBy(o => o.FullName);
            }

            // Each marker is separated from the list by a blank line; with no matches and no
            // markers the result is an empty string.
            if (logStartEnd)
            {
                sb.AppendLine("START OF HUNT TAG ASSEMBLIES");
                sb.AppendLine(string.Empty);
            }

            foreach (var asmb in asmbs)
            {
                sb.AppendLine(asmb.FullName);
            }

            if (logStartEnd)
            {
                sb.AppendLine(string.Empty);
                sb.AppendLine("END OF HUNT TAG ASSEMBLIES");
            }

            return sb.ToString();
        }
    }
}
