/*
 * Builds a Serilog ILogger for the platform from IConfiguration and AppOptions.
 */
#nullable enable
using Microsoft.Extensions.Configuration;
using Serilog;

namespace GARLEREX.HuntTag.Configuration;

public interface IPlatformLogger
{
    ILogger CreatePlatformLogger(IConfiguration configuration, AppOptions appOptions);
}
