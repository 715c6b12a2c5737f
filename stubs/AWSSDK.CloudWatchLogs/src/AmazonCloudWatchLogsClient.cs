// Stand-in for AWSSDK.CloudWatchLogs' client: each log event is appended to a local file named by log group and stream.
using System;
using System.IO;
using Amazon;

namespace Amazon.CloudWatchLogs
{
    public interface IAmazonCloudWatchLogs
    {
        /// <summary>Stores one formatted event in the given log group and stream.</summary>
        void PutLogEvent(string logGroupName, string logStreamName, string message);
    }

    /// <summary>
    /// Writes to HUNTTAG_DATA_DIR/cloudwatch/&lt;group&gt;/&lt;stream&gt;.log (or .run/device/... under the
    /// current directory). The keys and region are not needed: nothing leaves the machine.
    /// </summary>
    public class AmazonCloudWatchLogsClient : IAmazonCloudWatchLogs
    {
        private static readonly object _gate = new object();

        public AmazonCloudWatchLogsClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
        }

        public void PutLogEvent(string logGroupName, string logStreamName, string message)
        {
            var root = Environment.GetEnvironmentVariable("HUNTTAG_DATA_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Directory.GetCurrentDirectory(), ".run", "device");
            }

            // Group names may hold slashes ("/app/env"): they become nested folders under cloudwatch/.
            var folder = Path.Combine(Path.GetFullPath(root), "cloudwatch", logGroupName.Trim('/'));
            var text = message.EndsWith(Environment.NewLine) ? message : message + Environment.NewLine;
            lock (_gate)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, logStreamName + ".log"), text);
            }
        }
    }
}
