/*
 * Result of one sync run: success flag, hunt unit variant count, uploaded file name and message.
 */
namespace GARLEREX.HuntTag.API.Serverless.RequestResponse
{
    public class GDMSDataSyncResponse
    {
        public bool Success { get; set; }

        public int HuntUnitVariantCount { get; set; }

        public string HuntUnitVariantFileNameUploaded { get; set; }

        public string Message { get; set; }
    }
}
