using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace GARLEREX.Library.ContactMechanisms
{
    /// <summary>
    /// Sends mail; sandbox mode lets a request be checked without delivery to recipients.
    /// </summary>
    public interface IElectronicCommunication
    {
        /// <summary>
        /// Sends a text email
        /// </summary>
        /// <param name="sandboxMode">Flag that will determine if email are sent to the recipients</param>
        /// <param name="from">From email</param>
        /// <param name="fromAlias">From name</param>
        /// <param name="to">Recipient</param>
        /// <param name="toAlias">Recipient name</param>
        /// <param name="subject">Subject of the email</param>
        /// <param name="body">Body of the email</param>
        /// <param name="attachments">File paths for attachments</param>
        /// <returns>Returns a tuple that containing a flag indicating a successfull send and the HTTP response code of the request</returns>
        Task<(bool isSuccess, HttpStatusCode? statusCode)> SendTextEmail(
            bool sandboxMode,
            string from, string fromAlias,
            string to, string toAlias,
            string subject, string body,
            List<string> attachments);

        /// <summary>
        /// Sends an HTML email
        /// </summary>
        /// <param name="sandboxMode">Flag that will determine if email are sent to the recipients</param>
        /// <param name="from">From email</param>
        /// <param name="fromAlias">From name</param>
        /// <param name="to">Recipient</param>
        /// <param name="toAlias">Recipient name</param>
        /// <param name="subject">Subject of the email</param>
        /// <param name="body">Body of the email</param>
        /// <param name="attachments">File paths for attachments</param>
        /// <returns>Returns a tuple that containing a flag indicating a successfull send and the HTTP response code of the request</returns>
        Task<(bool isSuccess, HttpStatusCode? statusCode)> SendHtmlEmail(
            bool sandboxMode,
            string from, string fromAlias,
            string to, string toAlias,
            string subject, string body,
            List<string> attachments);
    }
}
