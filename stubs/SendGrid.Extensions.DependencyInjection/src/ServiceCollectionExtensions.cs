// Stand-in for SendGrid.Extensions.DependencyInjection: registers the served SendGrid client, its host taken from SENDGRID_HOST when set.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace SendGrid.Extensions.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers one ISendGridClient built from the configured options. When the environment
        /// variable SENDGRID_HOST is set (e.g. http://127.0.0.1:5080) mail goes to that host.
        /// </summary>
        public static IServiceCollection AddSendGrid(this IServiceCollection services, Action<SendGridClientOptions> configureOptions)
        {
            return services.AddSingleton<ISendGridClient>(_ =>
            {
                var options = new SendGridClientOptions();
                configureOptions(options);
                var host = Environment.GetEnvironmentVariable("SENDGRID_HOST");
                if (!string.IsNullOrEmpty(host))
                {
                    options.Host = host;
                }

                return new SendGridClient(options);
            });
        }
    }
}
