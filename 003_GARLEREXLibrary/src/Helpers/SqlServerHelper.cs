using System;
using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace GARLEREX.Library.Helpers
{
    public static class SqlServerHelper
    {
        // The Connection String should use the Host, DB and Port values from appsettings.json
        // Username and Password should be populated using Secret environment variables
        public static string GetConnectionString<T>(IConfiguration configuration, string connectionStringConfigurationName)
        {
            var connectionString = string.Empty;
            var builder = new SqlConnectionStringBuilder(configuration.GetConnectionString(connectionStringConfigurationName));

            // A non-empty DbPassword value replaces any password in the named connection string,
            // and a missing or empty one leaves it unchanged.
            if (!string.IsNullOrEmpty(configuration.GetValue<string>("DbPassword")))
            {
                builder.Password = configuration["DbPassword"];
            }

            connectionString = builder.ConnectionString;

            // Throws only when the builder holds no keywords at all, so a password alone is enough
            // to pass this check.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("The Connection String value is null, therefore the " + typeof(T).Name + " cannot be configured");
            }

            return connectionString;
        }
    }
}
