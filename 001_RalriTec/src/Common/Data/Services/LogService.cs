/*
 * Writes error, info and warning messages through one NLog logger shared by all instances, and
 * lists the files in a "logs" folder under the user's documents directory. The logger is built on
 * first use from the NLog.config resource embedded in the assembly that holds App.
 */
using System.Reflection;
using Microsoft.Maui.Storage;
using RalriTec.Common.Data.Helpers;
using NLog;

namespace RalriTec.Common.Data.Services;

public class LogService : ILogService
{
    private static Logger _logger;
    
    /// <summary>
    /// The lazy ??= has no lock, so concurrent first calls may each run CreateLogger.
    /// </summary>
    private static Logger Logger => _logger ??= CreateLogger();
    
    private static Logger CreateLogger()
    {
        // The configuration must load before GetCurrentClassLogger so the returned logger uses its
        // targets and rules.
        LogManager.Setup()
            .LoadConfigurationFromAssemblyResource(typeof(App).GetTypeInfo().Assembly, "NLog.config");
        return LogManager.GetCurrentClassLogger();
    }

    /// <inheritdoc />
    public void Log(Exception exception)
    {
        // ToString carries the exception type, message, stack trace and inner exceptions.
        Logger.Log(LogLevel.Error, exception.ToString());
    }

    /// <inheritdoc />
    public void LogInfo(string message)
    {
        Logger.Log(LogLevel.Info, message);
    }

    /// <inheritdoc />
    public void LogWarn(string message)
    {
        Logger.Log(LogLevel.Warn, message);
    }

    /// <inheritdoc />
    public void LogError(string message)
    {
        Logger.Log(LogLevel.Error, message);
    }

    /// <inheritdoc />
    public string[] GetLogFiles()
    {
        var directory = GetLogsDirectory();
        // A missing folder gives an empty array, where Directory.GetFiles would throw.
        if (!Directory.Exists(directory))
        {
            return Array.Empty<string>();
        }

        return Directory.GetFiles(directory);
    }

    private string GetLogsDirectory()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "logs");
    }
}
