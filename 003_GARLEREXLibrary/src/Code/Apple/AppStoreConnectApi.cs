/*
 * Fetches App Store Connect sales summary reports for a day, week, month or year and writes both
 * the raw report text and the unit totals into a StringBuilder supplied by the caller.
 * GetSalesReport picks a URL builder for the report type. ExecuteProcessSummary then sends the GET
 * through the lazily built HttpClient that the instance shares, gunzips the body and hands its
 * lines to ProcessSummary. ProcessSummary finds the Units and Product Type Identifier columns in
 * the header row and sums units for a fixed set of product types. Totals flow back up as ints, and
 * the StringBuilder is the only output callers get.
 */
using Flurl;
using FluentDateTime;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Net;

namespace GARLEREX.Library.Code.Apple
{
    public class AppStoreConnectApi
    {
        /// <summary>
        /// Built once, on first access to Client, and then reused for every request this instance
        /// makes.
        /// </summary>
        private HttpClient _client;

        public HttpClient Client
        {
            get
            {
                // The bearer header is taken from token only here, when the client is first
                // created, so assigning token after the first request does not change the header
                // that is sent.
                if (_client == null)
                {
                    _client = new HttpClient(new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
                    });
                    _client.DefaultRequestHeaders.Accept.Clear();
                    _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                    _client.DefaultRequestHeaders.Add("User-Agent", "AppStoreConnect Sales Reports");
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                return _client;
            }
        }

        public string token { get; set; }

        /// <summary>
        /// The App Store Connect API address: APPSTORECONNECT_BASE_URL when set, else the real one.
        /// </summary>
        public static string BaseUrl { get; set; } = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APPSTORECONNECT_BASE_URL"))
            ? "https://api.appstoreconnect.apple.com/"
            : Environment.GetEnvironmentVariable("APPSTORECONNECT_BASE_URL");

        public AppStoreConnectApi(string token)
        {
            this.token = token;
        }

        /// <summary>
        /// Retrieve a Sales Report from App Store Connect and write its summary to the StringBuilder:
        /// 1. DAILY = a daily transaction report
        /// 2. DAILYCUMULATIVE = the daily reports from the report date up to yesterday
        /// 3. WEEKLY = a weekly transaction report
        /// 4. MONTHLY = a monthly report
        /// 5. YEARLY = only the yearly report url is built
        /// </summary>
        /// <param name="sb">Receives the report data and totals.</param>
        /// <param name="reportType">Which type of report we're retrvieving. E.g. DAILY, WEEKLY</param>
        /// <param name="reportDate">The date to retrieve a report for.</param>
        /// <returns>An empty string.</returns>
        public async Task<string> GetSalesReport(StringBuilder sb, ReportType reportType, DateTime reportDate)
        {
            // Never reassigned below, so every call returns the empty string whatever happens;
            // results reach the caller only through sb.
            string url = string.Empty;

            try
            {
                sb.AppendLine(Environment.NewLine);
                sb.AppendLine(reportType.ToString());
                sb.AppendLine(Environment.NewLine);

                int totalUnits = 0;
                Url uri;
                int unit = 0;

                // Enum values not listed here fall back to the daily report URL and are fetched
                // and summed like DAILY.
                switch(reportType)
                {
                    case ReportType.DAILY:
                        uri = GetDailyReportUrl(reportDate);
                        totalUnits = await ExecuteProcessSummary(sb, reportType, reportDate, uri);

                        break;

                    case ReportType.DAILYCUMULATIVE:
                        var dailyReportDate = reportDate;

                        // Walks one calendar day at a time from reportDate through yesterday in
                        // UTC, inclusive, and fetches each day separately. For example, a
                        // reportDate three days before today fetches three daily reports, while a
                        // reportDate of today or later runs no iterations and reports a total of
                        // 0.
                        while (dailyReportDate.Date <= DateTime.UtcNow.AddDays(-1).Date)
                        {
                            uri = GetDailyReportUrl(dailyReportDate);
                            // Each day's count is kept in unit for its own summary line and is
                            // also added to the running total.
                            unit = await ExecuteProcessSummary(sb, reportType, dailyReportDate, uri);
                            totalUnits += unit;

                            sb.AppendLine($"Total Units For {dailyReportDate.Date.ToShortDateString()} - {unit}");
                            dailyReportDate = dailyReportDate.AddDays(1);
                        }

                        sb.AppendLine($"Total Units For {reportDate.Date.ToShortDateString()} To {DateTime.UtcNow.Date.ToShortDateString()} - {totalUnits}");

                        break;

                    case ReportType.WEEKLY:
                        uri = GetWeeklyReportUrl(reportDate);
                        totalUnits = await ExecuteProcessSummary(sb, reportType, reportDate, uri);

                        break;

                    case ReportType.MONTHLY:
                        uri = GetMonthlyReportUrl(reportDate);
                        totalUnits = await ExecuteProcessSummary(sb, reportType, reportDate, uri);

                        break;

                    case ReportType.YEARLY:
                        uri = GetYearlyReportUrl(reportDate);

                        break;

                    default:
                        uri = GetDailyReportUrl(reportDate);
                        totalUnits = await ExecuteProcessSummary(sb, reportType, reportDate, uri);

                        break;
                }
            }
            catch (HttpRequestException e)
            {
                // Request and parsing failures are only written to the console. Whatever sb
                // gathered before the failure is kept, and in the cumulative case the loop stops
                // at the failing day.
                Console.WriteLine(e);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return url;
        }

        private async Task<int> ExecuteProcessSummary(StringBuilder sb, ReportType reportType, DateTime reportDate, Url uri)
        {
            string url = uri.ToString();
            int totalUnits = 0;

            using var response = await Client.GetAsync(url);

            // Any status other than success or 404 appends nothing to sb and returns 0.
            if (response.IsSuccessStatusCode)
            {
                // The body bytes are treated as a gzip stream and decompressed by Decompress
                // before parsing.
                byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                var data = Decompress(bytes);
                // CRLF is turned into LF first, so splitting on '\n' leaves no stray '\r' at the
                // end of each row's last column.
                var lines = data.Replace("\r\n", "\n").Split('\n');

                // The full report text goes into sb before the per-product lines, so the raw data
                // appears above its breakdown.
                sb.AppendLine(data);
                sb.AppendLine(Environment.NewLine);

                totalUnits = ProcessSummary(sb, reportDate, lines);
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                sb.AppendLine($"No Data Found For The Report Type: {reportType}, For: {reportDate}");
            }

            return totalUnits;
        }

        /// <summary>
        /// Treats lines as tab-separated rows whose first row is the header. For example, a header
        /// of "Provider\tUnits\tProduct Type Identifier" gives units 1 and product 2, and a later
        /// row "X\t3\t1F" adds 3 to the total.
        /// </summary>
        private static int ProcessSummary(StringBuilder sb, DateTime reportDate, string[] lines)
        {
            // -1 means the column was not found; while units is -1, no row is counted.
            int units = -1;
            int product = -1;
            int i = -1;
            int totalUnits = 0;

            foreach (var line in lines)
            {
                i++;

                var columns = line.Split("\t");

                // Column positions are read from the header row only and then reused for every
                // later row.
                if (i == 0)
                {
                    units = GetColumnPosition("Units", i, columns);
                    product = GetColumnPosition("Product Type Identifier", i, columns);
                }

                // Rows with too few columns, such as the empty string left by a trailing newline,
                // are skipped by the length checks.
                if (units >= 0 && i > 0 && columns.Length > units && columns.Length > product)
                {
                    var prodId = columns[product];
                    // A Units value that does not parse as an int counts as 0, but the row is
                    // still logged.
                    int.TryParse(columns[units], out var totalSold);

                    // Only rows whose product type identifier exactly matches one of these values
                    // add to the total. Every other row is logged as SKIPPING, and the running
                    // total stays unchanged.
                    if (prodId.Equals("1") ||
                        prodId.Equals("1-B") ||
                        prodId.Equals("1E") ||
                        prodId.Equals("1EP") ||
                        prodId.Equals("1EU") ||
                        prodId.Equals("1F") ||
                        prodId.Equals("1T") ||
                        prodId.Equals("F1"))

                    {
                        totalUnits += totalSold;
                        sb.AppendLine($"Product: {prodId}, Unit Total: {totalSold}, Total Units: {totalUnits}");
                    }
                    else
                    {
                        sb.AppendLine($"SKIPPING Product: {prodId}, Unit Total: {totalSold}, Total Units: {totalUnits}");
                    }

                }
            }

            sb.AppendLine(Environment.NewLine);
            sb.AppendLine($"Total Units on {reportDate}: {totalUnits}");
            sb.AppendLine(Environment.NewLine);

            return totalUnits;
        }

        private static Url GetDailyReportUrl(DateTime reportDate)
        {
            return new Url(BaseUrl)
                .AppendPathSegment("v1")
                .AppendPathSegment("salesReports")
                .SetQueryParam("filter%5BreportDate%5D", $"{reportDate.ToString("yyyy-MM-dd")}")
                .SetQueryParam("filter%5Bfrequency%5D", "DAILY")
                .SetQueryParam("filter%5BreportSubType%5D", "SUMMARY")
                .SetQueryParam("filter%5BreportType%5D", "SALES")
                .SetQueryParam("filter%5BvendorNumber%5D", "YOUR_VENDOR_NUMBER");
        }

        private static Url GetWeeklyReportUrl(DateTime reportDate)
        {
            // Takes reportDate's end of week as FluentDateTime defines it, moves one day forward
            // and steps back seven days, which lands on the day after the previous week's end.
            // That date is sent as yyyy-MM-dd.
            var sundayReportDate = reportDate.EndOfWeek().AddDays(1).WeekEarlier();

            return new Url(BaseUrl)
                .AppendPathSegment("v1")
                .AppendPathSegment("salesReports")
                .SetQueryParam("filter%5BreportDate%5D", $"{sundayReportDate.ToString("yyyy-MM-dd")}")
                .SetQueryParam("filter%5Bfrequency%5D", "WEEKLY")
                .SetQueryParam("filter%5BreportSubType%5D", "SUMMARY")
                .SetQueryParam("filter%5BreportType%5D", "SALES")
                .SetQueryParam("filter%5BvendorNumber%5D", "YOUR_VENDOR_NUMBER");
        }

        private static Url GetMonthlyReportUrl(DateTime reportDate)
        {
            // Uses the month before reportDate, formatted yyyy-MM. For example, any reportDate in
            // March sends February, and a January date sends December of the previous year.
            var formattedReportDate = reportDate.AddMonths(-1).ToString("yyyy-MM");

            return new Url(BaseUrl)
                .AppendPathSegment("v1")
                .AppendPathSegment("salesReports")
                .SetQueryParam("filter%5BreportDate%5D", $"{formattedReportDate}")
                .SetQueryParam("filter%5Bfrequency%5D", "MONTHLY")
                .SetQueryParam("filter%5BreportSubType%5D", "SUMMARY")
                .SetQueryParam("filter%5BreportType%5D", "SALES")
                .SetQueryParam("filter%5BvendorNumber%5D", "YOUR_VENDOR_NUMBER");
        }

        private static Url GetYearlyReportUrl(DateTime reportDate)
        {
            // Only the four-digit year is sent as the report date.
            string formattedReportDate = reportDate.ToString("yyyy");

            return new Url(BaseUrl)
                .AppendPathSegment("v1")
                .AppendPathSegment("salesReports")
                .SetQueryParam("filter%5BreportDate%5D", $"{formattedReportDate}")
                .SetQueryParam("filter%5Bfrequency%5D", "YEARLY")
                .SetQueryParam("filter%5BreportSubType%5D", "SUMMARY")
                .SetQueryParam("filter%5BreportType%5D", "SALES")
                .SetQueryParam("filter%5BvendorNumber%5D", "YOUR_VENDOR_NUMBER");
        }

        /// <summary>
        /// Get the zero based column position of the column in the data
        /// </summary>
        /// <param name="columnName">Name of column to search for</param>
        /// <param name="lineNumber">Current line number we're processing</param>
        /// <param name="columns">All the columns</param>
        /// <returns></returns>
        private static int GetColumnPosition(string columnName, int lineNumber, string[] columns)
        {
            // The loop does not stop at the first hit, so when header names repeat, the last
            // matching index wins. The result is -1 when no column matches exactly
            // (case-sensitive) or when lineNumber is not 0.
            var result = -1;

            for (var i = 0; i < columns.Length; i++)
            {
                if (lineNumber == 0 && columns[i].Equals(columnName))
                {
                    result = i;
                    Console.WriteLine(columns[result]);
                }
            }

            return result;
        }

        private static string Decompress(byte[] bytes)
        {
            // Reads the whole gzip stream into memory and decodes it as UTF-8. Bytes that are not
            // gzip data make GZipStream throw, and GetSalesReport's catch writes that exception to
            // the console.
            using var memoryStream = new MemoryStream(bytes);
            using var decompressStream = new GZipStream(memoryStream, CompressionMode.Decompress);
            using var resultStream = new MemoryStream();

            decompressStream.CopyTo(resultStream);
            var resultBytes = resultStream.ToArray();
            return Encoding.UTF8.GetString(resultBytes);
        }
    }
}
