// Stand-in for Serilog.Sinks.AwsCloudWatch's ConfigurableLogStreamNameProvider: a fixed stream name, optionally followed by the host name and an instance id.
using System;

namespace Serilog.Sinks.AwsCloudWatch.LogStreamNameProvider
{
    public class ConfigurableLogStreamNameProvider : ILogStreamNameProvider
    {
        private readonly string _logStreamName;

        public ConfigurableLogStreamNameProvider(string logStreamName, bool appendHostName, bool appendUniqueInstanceGuid)
        {
            _logStreamName = logStreamName;
            if (appendHostName)
            {
                _logStreamName += "_" + Environment.MachineName;
            }

            if (appendUniqueInstanceGuid)
            {
                _logStreamName += "_" + Guid.NewGuid().ToString("N");
            }
        }

        public string GetLogStreamName()
        {
            return _logStreamName;
        }
    }
}
