/*
 * Writes entries to a system log or to an error log, as errors or warnings, and each entry can
 * carry the tenant it concerns.
 */
namespace TELTATRO.Common.Logging;

public interface IErrorLogger
{
    void AddToSystemLog(string message, LogMetaData? metaData = null);

    void AddToErrorLog(string message, LogMetaData? metaData = null);

    void AddToErrorLog(Exception exception, string? message = null, LogMetaData? metaData = null);

    void AddWarningToErrorLog(string message, LogMetaData? metaData = null);
}
