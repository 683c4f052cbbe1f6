/*
 * Writes info, warning, error and exception log entries, and lists the log files.
 */
namespace RalriTec.Common.Data.Services;

public interface ILogService
{
    void LogInfo(string message);
    void LogWarn(string message);
    void LogError(string message);
    void Log(Exception exception);
    string[] GetLogFiles();
}
