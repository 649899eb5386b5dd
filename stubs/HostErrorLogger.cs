// Stand-in for the maker's error logger, which can't be had here: it writes every entry through
// the host's ILogger.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TELTATRO.Common.Logging;

namespace TELTATRO.WebInfrastructure.Stubs;

public sealed class HostErrorLogger : IErrorLogger
{
    /// <summary>
    /// The host's logger; set once the host is built. Entries before that are dropped.
    /// </summary>
    public ILogger Logger { get; set; } = NullLogger.Instance;

    public void AddToSystemLog(string message, LogMetaData? metaData = null) =>
        Logger.LogInformation("{Message} [tenant '{TenantCode}']", message, metaData?.TenantCode);

    public void AddToErrorLog(string message, LogMetaData? metaData = null) =>
        Logger.LogError("{Message} [tenant '{TenantCode}']", message, metaData?.TenantCode);

    public void AddToErrorLog(Exception exception, string? message = null, LogMetaData? metaData = null) =>
        Logger.LogError(exception, "{Message} [tenant '{TenantCode}']", message ?? exception.Message, metaData?.TenantCode);

    public void AddWarningToErrorLog(string message, LogMetaData? metaData = null) =>
        Logger.LogWarning("{Message} [tenant '{TenantCode}']", message, metaData?.TenantCode);
}
