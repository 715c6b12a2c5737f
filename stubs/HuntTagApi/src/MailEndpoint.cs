// Part of the HuntTag servers' stand-in: SendGrid's v3 mail send, keeping each message and its attachments in a folder.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace HuntTagApi
{
    public class MailEndpoint
    {
        private readonly AppConfig _config;
        private readonly string _mailDir;

        public MailEndpoint(AppConfig config, string mailDir)
        {
            _config = config;
            _mailDir = mailDir;
        }

        /// <summary>
        /// Checks the Bearer key, then stores message.json as received and each attachment decoded
        /// under {mail dir}/{time}-{guid}/. Answers 202, or 200 in sandbox mode, as SendGrid does.
        /// </summary>
        public async Task<IResult> Send(HttpRequest request)
        {
            if (request.Headers.Authorization != "Bearer " + _config.SendGridKey)
            {
                return Errors(StatusCodes.Status401Unauthorized, "The provided authorization grant is invalid, expired, or revoked");
            }
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            JsonNode message;
            try
            {
                message = JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                // Only unparsable JSON gives 400 in this stub; SendGrid also answers 400 when the
                // body lacks required fields such as personalizations or from.
                return Errors(StatusCodes.Status400BadRequest, "Bad Request");
            }

            var folder = Path.Combine(_mailDir, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}");
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, "message.json"), text);
            foreach (var attachment in (message["attachments"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var name = Path.GetFileName((string)attachment["filename"]);
                await File.WriteAllBytesAsync(Path.Combine(folder, name), Convert.FromBase64String((string)attachment["content"]));
            }

            var sandbox = (bool?)message["mail_settings"]?["sandbox_mode"]?["enable"] == true;
            return Results.StatusCode(sandbox ? StatusCodes.Status200OK : StatusCodes.Status202Accepted);
        }

        private static IResult Errors(int statusCode, string message)
        {
            return Results.Json(new { errors = new[] { new { message, field = (string)null, help = (string)null } } }, statusCode: statusCode);
        }
    }
}
