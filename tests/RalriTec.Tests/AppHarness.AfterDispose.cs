using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Services;

namespace RalriTec.Tests;

// An app's background work can outlive its harness (on a phone the process would be gone). When its failure reaches the app's
// UnobservedTaskException handler after the app's container was disposed, that handler's logging would throw on the finalizer
// thread and end the whole test run; this handler runs first and gives ServiceHelper a live log service for it.
internal static class AppHarnessAfterDispose
{
    [ModuleInitializer]
    internal static void Init() => TaskScheduler.UnobservedTaskException += (_, _) =>
    {
        var services = ServiceHelper.Services;
        try { services?.GetService(typeof(ILogService)); }
        catch (ObjectDisposedException)
        {
            if (ReferenceEquals(ServiceHelper.Services, services))
                ServiceHelper.Services = new ServiceCollection().AddSingleton<ILogService, LogService>().BuildServiceProvider();
        }
    };
}
