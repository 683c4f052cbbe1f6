/*
 * Static service locator. Initialize must run before GetService, and an unregistered type makes
 * GetService throw.
 */
namespace RalriTec.Common.Data.Helpers;

public static class ServiceHelper
{
    public static IServiceProvider Services { get; set; }

    public static void Initialize(IServiceProvider services) => Services = services;

    public static T GetService<T>() => Services.GetRequiredService<T>();
}
