/*
 * Adds integer columns to existing tables in the connected SQLite database. Each public method
 * names one table and column and calls HandleAddIntegerColumn. That method first probes the column
 * with a SELECT and runs ALTER TABLE only when the probe says it is missing, so every method can
 * run again on an upgraded database without error.
 */
using System;
using System.Threading.Tasks;
using GARLEREX.HuntTag.Models;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;

namespace GARLEREX.HuntTag.Helpers
{
    public class UpgradeManager
    {
        private readonly SQLiteAsyncConnection _database;

        public UpgradeManager(SQLiteAsyncConnection database)
        {
            _database = database;
        }

        public async Task Add_License_IsLicenseVoided()
        {
            // Existing rows receive 0 for the new column.
            await HandleAddIntegerColumn(nameof(License), nameof(License.IsLicenseVoided), "0");
        }

        public async Task Add_Tag_IsTagVoided()
        {
            await HandleAddIntegerColumn(nameof(Tag), nameof(Tag.IsTagVoided), "0");
        }

        public async Task Add_Tag_IsTagUsed()
        {
            await HandleAddIntegerColumn(nameof(Tag), nameof(Tag.IsTagUsed), "0");
        }

        public async Task Add_Tag_IsDeleted()
        {
            await HandleAddIntegerColumn(nameof(Tag), nameof(Tag.IsDeleted), "0");
        }

        public async Task Add_Tag_AskDidTurkeyHaveBeard()
        {
            await HandleAddIntegerColumn(nameof(Tag), nameof(Tag.AskDidTurkeyHaveBeard), "0");
        }

        public async Task Add_TagResponse_IsTagResponseReadyToUpload()
        {
            await HandleAddIntegerColumn(nameof(TagResponse), nameof(TagResponse.IsTagResponseReadyToUpload), "0");
        }

        public async Task Add_TagResponse_AskDidTurkeyHaveBeard()
        {
            await HandleAddIntegerColumn(nameof(TagResponse), nameof(TagResponse.AskDidTurkeyHaveBeard), "0");
        }

        public async Task Add_TagResponse_TurkeyDidHaveBeard()
        {
            await HandleAddIntegerColumn(nameof(TagResponse), nameof(TagResponse.TurkeyDidHaveBeard), "0");
        }

        public async Task Add_TagResponse_TurkeyBeardLengthInches()
        {
            await HandleAddIntegerColumn(nameof(TagResponse), nameof(TagResponse.TurkeyBeardLengthInches), "0");
        }

        public async Task Add_TransportationInfo_IsTransport()
        {
            // This column alone defaults to 1, so existing transportation rows count as set.
            await HandleAddIntegerColumn(nameof(TransportationInfo), nameof(TransportationInfo.IsTransport), "1");
        }

        private async Task AddIntegerColumn(string tableName, string columnName, string defaultValue = "0")
        {
            // SQLite fills every existing row with the DEFAULT value. Running this on a column
            // that already exists throws, which is why it is reached only through
            // HandleAddIntegerColumn.
            await _database.ExecuteAsync($"ALTER TABLE {tableName} Add {columnName} integer DEFAULT ({defaultValue})");
        }

        /// <summary>
        /// A SELECT that runs without error means the column exists. An exception whose message is
        /// exactly "not an error", ignoring case, also counts as existing. Any other exception,
        /// such as an unknown column, leaves the result false.
        /// </summary>
        private async Task<bool> DoesColumnExist(string tableName, string columnName)
        {
            var isAdded = false;
            try
            {
                await _database.ExecuteAsync($"Select {columnName} From {tableName}");
                isAdded = true;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLowerInvariant().CompareTo("not an error") == 0)
                {
                    isAdded = true;
                }
            }
            return isAdded;
        }

        /// <summary>
        /// Makes each upgrade idempotent: a present column is left untouched, and a missing one is
        /// added with the given default.
        /// </summary>
        private async Task HandleAddIntegerColumn(string tableName, string columnName, string defaultValue = "0")
        {
            var isAdded = await DoesColumnExist(tableName, columnName);
            if (!isAdded)
            {
                await AddIntegerColumn(tableName, columnName, defaultValue);
            }
        }
    }
}
