// Stand-in for the RalriTec (TordaVex) server: the entry point, and the builder tests use to start it in-process.
using System.Text.Json;
using Microsoft.Extensions.Logging.Console;

namespace TordaVexServer;

public static class Program
{
    public static void Main(string[] args) => ServerApp.Build(args).Run();
}

public static class ServerApp
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    // Seed: the seedPath argument, else `--seed <path>`, else the TORDAVEX_SEED environment variable, else seed.json beside the program.
    public static WebApplication Build(string[] args, string? seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.Configure<ConsoleLoggerOptions>(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
        seedPath ??= builder.Configuration["seed"] ?? builder.Configuration["TORDAVEX_SEED"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        var store = Store.Load(seedPath);
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        Api.Map(app, store);
        Web.Map(app, store);
        return app;
    }
}
