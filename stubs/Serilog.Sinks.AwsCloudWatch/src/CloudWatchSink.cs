// Stand-in for Serilog.Sinks.AwsCloudWatch: options, stream name provider and a sink that hands each formatted event to the CloudWatch Logs client at once.
using System;
using System.IO;
using Amazon.CloudWatchLogs;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace Serilog.Sinks.AwsCloudWatch
{
    public interface ILogStreamNameProvider
    {
        string GetLogStreamName();
    }

    /// <summary>
    /// What the sink writes where. Batching, queue, period and retry settings are kept only:
    /// this sink writes each event as it comes.
    /// </summary>
    public class CloudWatchSinkOptions
    {
        public string LogGroupName { get; set; }

        public ITextFormatter TextFormatter { get; set; }

        public LogEventLevel MinimumLogEventLevel { get; set; } = LogEventLevel.Information;

        public int BatchSizeLimit { get; set; }

        public int QueueSizeLimit { get; set; }

        public TimeSpan Period { get; set; }

        public bool CreateLogGroup { get; set; }

        public ILogStreamNameProvider LogStreamNameProvider { get; set; }

        public byte RetryAttempts { get; set; }
    }

    public static class AwsCloudWatchConfigurationExtension
    {
        /// <summary>Adds the CloudWatch sink, taking only events at or above options.MinimumLogEventLevel.</summary>
        public static LoggerConfiguration AmazonCloudWatch(this LoggerSinkConfiguration loggerConfiguration, CloudWatchSinkOptions options, IAmazonCloudWatchLogs cloudWatchClient)
        {
            return loggerConfiguration.Sink(new CloudWatchLogSink(cloudWatchClient, options), options.MinimumLogEventLevel);
        }
    }

    internal class CloudWatchLogSink : ILogEventSink
    {
        private readonly IAmazonCloudWatchLogs _client;
        private readonly CloudWatchSinkOptions _options;
        private readonly string _logStreamName;

        public CloudWatchLogSink(IAmazonCloudWatchLogs client, CloudWatchSinkOptions options)
        {
            _client = client;
            _options = options;
            _logStreamName = options.LogStreamNameProvider.GetLogStreamName();
        }

        public void Emit(LogEvent logEvent)
        {
            var writer = new StringWriter();
            _options.TextFormatter.Format(logEvent, writer);
            _client.PutLogEvent(_options.LogGroupName, _logStreamName, writer.ToString());
        }
    }
}
