namespace GARLEREX.HuntTag.API.Serverless.RequestResponse
{
    /// <summary>
    /// Input for one sync run. The two year fields pick where the extract starts, and BucketRoot
    /// plus HuntUnitVariantsFilename name where the upload goes.
    /// </summary>
    public class GDMSDataSyncRequest
    {
        /// <summary>
        /// If IsTestRequest = true, process but don't upload huntUnitVariants json file to S3 bucket
        /// </summary>
        public bool IsTestRequest { get; set; }

        /// <summary>
        /// True = Current Year Minus One (Foward From)
        /// </summary>
        public bool UseCurrentYearMinusOne { get; set; }

        /// <summary>
        /// Use if UseCurrentYearMinusOne = false
        /// Example 2021, would mean from January 1, 2021 onwards
        /// </summary>
        public int ExtractFromYear { get; set; }

        public string Configuration { get; set; }

        /// <summary>
        /// Example: bucketName:key/subkey
        /// </summary>
        public string BucketRoot { get; set; }

        public string HuntUnitVariantsFilename { get; set; }
    }
}
