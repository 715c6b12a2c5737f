// Part of the HuntTag servers' stand-in: App Store Connect's sales reports, gzipped TSV files it holds by frequency and date.
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace HuntTagApi
{
    public class SalesReportsEndpoint
    {
        private readonly string _reportsDir;

        public SalesReportsEndpoint(string reportsDir)
        {
            _reportsDir = reportsDir;
        }

        /// <summary>
        /// GET /v1/salesReports?filter[frequency]=DAILY|WEEKLY|MONTHLY|YEARLY&amp;filter[reportDate]=...:
        /// the file {reports dir}/{frequency}/{reportDate}.tsv gzipped, 404 when there is none.
        /// </summary>
        public IResult Get(HttpRequest request)
        {
            // Any bearer token that is not empty is let through here, while App Store Connect only
            // accepts a JWT signed with the team's API key.
            if (string.IsNullOrEmpty(request.Headers.Authorization.ToString().Replace("Bearer", string.Empty).Trim()))
            {
                return Error(StatusCodes.Status401Unauthorized, "NOT_AUTHORIZED", "Provide a properly configured and signed bearer token.");
            }
            string frequency = request.Query["filter[frequency]"];
            string reportDate = request.Query["filter[reportDate]"];
            // App Store Connect also requires filter[vendorNumber], which is never checked here,
            // and reportDate only has to be digits and hyphens here.
            if (!Regex.IsMatch(frequency ?? string.Empty, "^(DAILY|WEEKLY|MONTHLY|YEARLY)$") || !Regex.IsMatch(reportDate ?? string.Empty, "^[0-9-]+$")
                || request.Query["filter[reportType]"] != "SALES" || request.Query["filter[reportSubType]"] != "SUMMARY")
            {
                return Error(StatusCodes.Status400BadRequest, "PARAMETER_ERROR.INVALID", "The report filters are not valid.");
            }
            var file = Path.Combine(_reportsDir, frequency, reportDate + ".tsv");
            if (!File.Exists(file))
            {
                return Error(StatusCodes.Status404NotFound, "NOT_FOUND", "There were no sales for the date specified.");
            }

            using var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionLevel.Optimal))
            {
                gzip.Write(File.ReadAllBytes(file));
            }
            return Results.Bytes(zipped.ToArray(), "application/a-gzip");
        }

        private static IResult Error(int status, string code, string detail)
        {
            return Results.Json(new { errors = new[] { new { status = status.ToString(), code, detail } } }, statusCode: status);
        }
    }
}
