/*
 * Sends a single-recipient email through an injected SendGrid client, either as plain text or as
 * HTML. The two public methods differ only in the MIME type they pass to the private SendEmail.
 * SendEmail builds the message, reads any attachment files from disk, sends the message and
 * returns the response's success flag together with its HTTP status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace GARLEREX.Library.ContactMechanisms
{
    public class SendGridElectronicCommunication : IElectronicCommunication
    {
        #region Properties

        /// <summary>
        /// Supplied once through the constructor and used for every send. This class never creates
        /// or disposes it.
        /// </summary>
        private ISendGridClient _sendGridClient;
        #endregion

        #region Constructors

        public SendGridElectronicCommunication(ISendGridClient sendGridClient)
        {
            _sendGridClient = sendGridClient;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the tuple from SendEmail unchanged. The first item is true when the response
        /// reports a success status.
        /// </summary>
        public async Task<(bool, HttpStatusCode?)> SendTextEmail(bool sandboxMode, string from, string fromAlias,
            string to, string toAlias, string subject, string body, List<string> attachments)
        {
            var (isSucessStatusCode, statusCode) = await SendEmail(MimeType.Text, sandboxMode, from, fromAlias, to,
                toAlias, subject, body, attachments);

            return (isSucessStatusCode, statusCode);
        }

        public async Task<(bool, HttpStatusCode?)> SendHtmlEmail(bool sandboxMode, string from, string fromAlias, string to,
            string toAlias, string subject, string body, List<string> attachments)
        {

            var (isSucessStatusCode, statusCode) = await SendEmail(MimeType.Html, sandboxMode, from, fromAlias, to,
                toAlias, subject, body, attachments);

            return (isSucessStatusCode, statusCode);
        }

        /// <summary>
        /// When sandboxMode is true the request carries SendGrid's sandbox setting, so the API
        /// checks the message without delivering it.
        /// </summary>
        private async Task<(bool, HttpStatusCode?)> SendEmail(string mimeType, Boolean sandboxMode, string from, string fromAlias,
            string to, string toAlias, string subject, string body, List<string> attachments)
        {
            // fromAlias becomes the sender's display name. The code adds only one To address.
            var msg = new SendGridMessage
            {
                MailSettings = new MailSettings { SandboxMode = new SandboxMode { Enable = sandboxMode } },
                From = new EmailAddress(from, fromAlias),
                Subject = subject
            };

            msg.AddContent(mimeType, body); //e.g. MimeType.Text
            msg.AddTo(new EmailAddress(to, toAlias));

            // A null list sends no attachments. Each path is read fully into memory and
            // base64-encoded, so a missing or unreadable file throws before anything is sent.
            foreach (var attachment in attachments ?? new List<string>())
            {
                var bytes = await File.ReadAllBytesAsync(attachment);
                var file = Convert.ToBase64String(bytes);

                // Filename is the file's name without its directories.
                msg.AddAttachment(new Attachment() { Filename = Path.GetFileName(attachment), Content = file });
            }

            // ConfigureAwait(false) lets the remaining code resume on any thread instead of the
            // captured context.
            var response = await _sendGridClient.SendEmailAsync(msg).ConfigureAwait(false);

            // Return
            var (isSucessStatusCode, statusCode) = (response.IsSuccessStatusCode, response.StatusCode);

            return (isSucessStatusCode, statusCode);
        }
        #endregion
    }
}
