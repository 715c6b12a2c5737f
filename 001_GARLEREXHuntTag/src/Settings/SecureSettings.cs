/*
 * Wraps Xamarin.Essentials SecureStorage as a set of named string settings: device ID, default
 * language, API token, a second-hunt flag, token source, customer ID, a current date and
 * caller-keyed versions. Each public getter and setter goes through the private Get, Set, Exists
 * and Remove helpers at the bottom, which normalize empty values and log platform failures before
 * rethrowing. Read the device ID early, because when none is stored, all secure storage is wiped
 * before a new one is created.
 */
using System;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Helpers;

namespace GARLEREX.HuntTag.Settings
{
    internal static class SecureSettings
    {
        /// <summary>
        /// Each key is the name its value is saved under, so changing a key's string makes values
        /// saved under the old string unreachable.
        /// </summary>
        private readonly static string UniqueDeviceIdKey = "UniqueDeviceId";
        private readonly static string DefaultLanguageKey = "DefaultLanguage";
        private static string APIJWTKey = "APIJWT";
        private static string AddSecondHuntKey = "AddSecondHunt";
        private readonly static string TokenSourceKey = "TokenSource";
        private readonly static string CustomerIdKey = "CustomerId";
        /// <summary>
        /// The stored name here is "CurrentData", and existing saved dates live under that exact
        /// string.
        /// </summary>
        private static string CurrentDateKey = "CurrentData";

        /// <summary>
        /// Returns the stored device ID, creating one on first use. A null read means nothing is
        /// stored, so a new GUID is saved and, if AppCenterService.Current exists, registered
        /// there. Later calls then return the same ID.
        /// </summary>
        internal static async Task<string> GetUniqueDeviceId()
        {

            try
            {
                string uniqueDeviceIdValue = await Get(UniqueDeviceIdKey).ConfigureAwait(true);

                if (uniqueDeviceIdValue == null)
                {
                    // Clearing has to come before saving the new ID, or RemoveAll would erase the
                    // ID as well. It also drops any token, customer ID or other setting left over
                    // from before.
                    RemoveAll();
                    uniqueDeviceIdValue = Guid.NewGuid().ToString();
                    await Set(UniqueDeviceIdKey, uniqueDeviceIdValue).ConfigureAwait(true);
                    AppCenterService.Current?.RegisterDevice(uniqueDeviceIdValue);
                }

                return uniqueDeviceIdValue;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the saved language. On the first call it stores "en-US" and returns it, so the
        /// default is persisted from then on.
        /// </summary>
        internal static async Task<string> GetDefaultLanguage()
        {
            try
            {
                string defaultLanguage = "en-US";

                if (!await Exists(DefaultLanguageKey))
                {
                    await SetDefaultLanguage(defaultLanguage).ConfigureAwait(true);
                }
                else
                {
                    defaultLanguage = await Get(DefaultLanguageKey).ConfigureAwait(true);
                }

                return defaultLanguage;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task SetDefaultLanguage(string defaultLanguage)
        {
            try
            {
                await Set(DefaultLanguageKey, defaultLanguage).ConfigureAwait(true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task RemoveDefaultLanguage()
        {
            try
            {
                if (await Exists(DefaultLanguageKey))
                {
                    Remove(DefaultLanguageKey);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no token has been saved, since SecureStorage yields null for a missing
        /// key.
        /// </summary>
        internal static async Task<string> GetAPIJWT()
        {
            try
            {
                return await Get(APIJWTKey).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, "Failed retrieving APIJWTKey from SecureStorage");
                throw;
            }
        }

        internal static async Task SetAPIJWT(string apiJWT)
        {
            try
            {
                await Set(APIJWTKey, apiJWT).ConfigureAwait(true);
                App.AppLogger.LogDebug("New APIJWTKey Created");
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, "Failed Saving APIJWTKey to SecureStorage");
                throw;
            }
        }

        internal static async Task RemoveAPIJWT()
        {
            try
            {
                if (await Exists(APIJWTKey))
                {
                    Remove(APIJWTKey);
                }
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, "Failed Removing APIJWTKey From Secure Storage");
                throw;
            }
        }

        /// <summary>
        /// Reads the flag, flips it, saves the new value and returns it. A missing or unparsable
        /// value reads as false, so the first toggle stores "True".
        /// </summary>
        internal static async Task<bool> ToggleAddSecondHunt()
        {
            //Toggle the value
            var existingAddSecondHunt = await GetAddSecondHuntAsync();
            var newAddSecondHunt = !existingAddSecondHunt;

            //Save the value
            await SetAddSecondHunt(newAddSecondHunt);

            return newAddSecondHunt;
        }

        /// <summary>
        /// Synchronous form of GetAddSecondHuntAsync: it runs the read on the thread pool and
        /// blocks the caller until the read finishes. An exception inside the task comes out of
        /// Wait wrapped in an AggregateException, and that wrapper is what gets logged and
        /// rethrown.
        /// </summary>
        internal static bool GetAddSecondHunt()
        {
            try
            {
                bool addSecondHunt = false;

                Task.Run(async () =>
                {
                    // TryParse leaves false for null or non-boolean text, so an unset flag reads
                    // as false.
                    bool.TryParse(await Get(AddSecondHuntKey), out addSecondHunt);
                }).Wait();

                return addSecondHunt;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, "Failed retrieving AddSecondHuntKey from SecureStorage");
                throw;
            }
        }

        internal static async Task<bool> GetAddSecondHuntAsync()
        {
            try
            {
                bool addSecondHunt = false;

                bool.TryParse(await Get(AddSecondHuntKey).ConfigureAwait(true), out addSecondHunt);

                return addSecondHunt;
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, "Failed retrieving AddSecondHuntKey from SecureStorage");
                throw;
            }
        }

        public static async Task SetAddSecondHunt(bool addSecondHunt)
        {
            try
            {
                // bool.ToString writes "True" or "False", which bool.TryParse in the getters reads
                // back.
                await Set(AddSecondHuntKey, addSecondHunt.ToString()).ConfigureAwait(true);
                App.AppLogger.LogDebug("New AddSecondHuntKey Created: {AddSecondHuntKey}", null, addSecondHunt);
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, $"Failed Saving AddSecondHuntKey {addSecondHunt} to SecureStorage");
                throw;
            }
        }

        internal static void RemoveAddSecondHunt()
        {
            try
            {
                Remove(AddSecondHuntKey);
            }
            catch (Exception ex)
            {

                App.AppLogger.LogError(ex, "Failed Removing AddSecondHuntKey From Secure Storage");
                throw;
            }
        }

        internal static async Task SetTokenSource(string authenticationSource)
        {
            try
            {
                await Set(TokenSourceKey, authenticationSource).ConfigureAwait(true);

                App.AppLogger.LogDebug("New TokenSourceKey Created: {TokenSourceKey}", null, authenticationSource);
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, $"Failed Saving TokenSourceKey {authenticationSource} to SecureStorage");
                throw;
            }
        }

        internal static async Task<string> GetTokenSource()
        {
            try
            {
                return await Get(TokenSourceKey).ConfigureAwait(true);
            }
            catch (Exception ex)
            {

                App.AppLogger.LogError(ex, "Failed retrieving TokenSourceKey from SecureStorage");
                throw;
            }
        }

        internal static void RemoveTokenSource()
        {
            try
            {
                Remove(TokenSourceKey);
            }
            catch (Exception ex)
            {

                App.AppLogger.LogError(ex, "Failed Removing TokenSourceKey From Secure Storage");
                throw;
            }
        }

        internal static async Task<string> GetCustomerId()
        {
            try
            {
                return await Get(CustomerIdKey);
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, "Failed retrieving UniqueCustomerIdKey from SecureStorage");
                throw;
            }
        }

        public static async Task SetCustomerId(string customerId)
        {
            try
            {
                // A customer ID of "0" is saved as an empty string, so GetCustomerId returns ""
                // for it rather than "0". The debug log still shows the value that was passed in.
                await Set(CustomerIdKey, customerId != "0" ? customerId : string.Empty).ConfigureAwait(true);
                App.AppLogger.LogDebug("New UniqueCustomerIdKey Created: {UniqueCustomerIdKey}", null, customerId);
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, $"Failed Saving UniqueCustomerIdKey {customerId} to SecureStorage");
                throw;
            }
        }

        internal static void RemoveCustomerId()
        {
            try
            {
                Remove(CustomerIdKey);
            }
            catch (Exception ex)
            {

                App.AppLogger.LogError(ex, "Failed Removing UniqueCustomerIdKey From Secure Storage");
                throw;
            }
        }

        internal static async Task<string> GetCurrentDate()
        {
            try
            {
                return await Get(CurrentDateKey);
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, "Failed retrieving CurrentDateKey from SecureStorage");
                throw;
            }
        }

        public static async Task SetCurrentDate(string currentDate)
        {
            try
            {
                // Null input is stored as an empty string, which matches Set's own normalization.
                await Set(CurrentDateKey, !string.IsNullOrEmpty(currentDate) ? currentDate : string.Empty).ConfigureAwait(true);
                App.AppLogger.LogDebug("New CurrentDateKey Created: {CurrentDateKey}", null, currentDate);
            }
            catch (Exception ex)
            {
                App.AppLogger.LogError(ex, $"Failed Saving CurrentDateKey {currentDate} to SecureStorage");
                throw;
            }
        }

        internal static void RemoveCurrentDate()
        {
            try
            {
                Remove(CurrentDateKey);
            }
            catch (Exception ex)
            {

                App.AppLogger.LogError(ex, "Failed Removing CurrentDateKey From Secure Storage");
                throw;
            }
        }

        /// <summary>
        /// Reads a version under a key chosen by the caller. A missing key is created holding an
        /// empty string and that empty string is returned, so callers get "" rather than null on
        /// first use.
        /// </summary>
        internal static async Task<string> GetVersion(string versionKey)
        {
            try
            {
                string version = string.Empty;

                if (!await Exists(versionKey))
                {
                    await SetVersion(versionKey, version).ConfigureAwait(true); ;
                }
                else
                {
                    version = await Get(versionKey).ConfigureAwait(true);
                }

                return version;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task SetVersion(string versionKey, string version)
        {
            try
            {
                await Set(versionKey, version).ConfigureAwait(true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task RemoveVersion(string versionKey)
        {
            try
            {
                if (await Exists(versionKey))
                {
                    Remove(versionKey);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clears the second-hunt flag, the token, the current date and the customer ID. The device
        /// ID, default language, token source and version keys are kept.
        /// </summary>
        internal static void RemoveAllSettings()
        {
            try
            {
                RemoveAddSecondHunt();
                RemoveAPIJWT();
                RemoveCurrentDate();
                RemoveCustomerId();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Common Settings
        /// <summary>
        /// Erases every SecureStorage entry for the app, not only the keys named in this class.
        /// Within this class, only GetUniqueDeviceId calls it.
        /// </summary>
        static void RemoveAll()
        {
            Xamarin.Essentials.SecureStorage.RemoveAll();
        }

        /// <summary>
        /// Returns SecureStorage's result for whether a value was removed; the callers here ignore
        /// that result.
        /// </summary>
        static bool Remove(string key)
        {
            return Xamarin.Essentials.SecureStorage.Remove(key);
        }

        /// <summary>
        /// Tests presence by reading the full value: a null result means the key was never set or
        /// has been removed.
        /// </summary>
        static async Task<bool> Exists(string key)
        {
            return await Xamarin.Essentials.SecureStorage.GetAsync(key) != null;
        }

        static async Task Set(string key, string value)
        {
            try
            {
                // Null and empty values are both written as string.Empty, so null never reaches
                // SetAsync.
                value = !string.IsNullOrEmpty(value) ? value : string.Empty;

                await Xamarin.Essentials.SecureStorage.SetAsync(key, value);
            }
            catch (Exception ex)
            {
                // Possible that device doesn't support secure storage on device.
                App.AppLogger.LogError(ex, "The SecureStorage Feature Doesn't Exist For This Platform");
                throw;
            }
        }

        static async Task<string> Get(string key)
        {
            try
            {
                // Returns null for a key that holds no value. Read failures are logged here and
                // then rethrown to the caller.
                return await Xamarin.Essentials.SecureStorage.GetAsync(key).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Possible that device doesn't support secure storage on device.
                App.AppLogger.LogError(ex, "The SecureStorage Feature Doesn't Exist For This Platform");
                throw;
            }
        }
        #endregion
    }
}
