// Stand-in for Microsoft.Maui.Hosting: MauiApp and its builder over a real Microsoft.Extensions.DependencyInjection container.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Maui
{
    public interface IApplication { }

    // What the platform's application object offers (MAUI's Android MauiApplication sets it); the stand-in sets it in MauiAppBuilder.Build().
    public interface IPlatformApplication
    {
        static IPlatformApplication Current { get; set; }
        IServiceProvider Services { get; }
    }
}

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public interface IMauiHandlersCollection { }

    public sealed partial class MauiAppBuilder
    {
        private MauiAppBuilder() { }

        public IServiceCollection Services { get; } = new ServiceCollection();

        internal static MauiAppBuilder Create() => new();

        public MauiAppBuilder UseMauiApp<TApp>() where TApp : class, IApplication
        {
            Services.TryAddSingleton<TApp>();
            Services.TryAddSingleton<IApplication>(sp => sp.GetRequiredService<TApp>());
            return this;
        }

        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(new FontCollection());
            return this;
        }

        public MauiAppBuilder ConfigureMauiHandlers(Action<IMauiHandlersCollection> configureDelegate)
        {
            configureDelegate?.Invoke(new HandlersCollection());
            return this;
        }

        public MauiApp Build()
        {
            var app = new MauiApp(Services.BuildServiceProvider());
            IPlatformApplication.Current = new PlatformApplication(app.Services);
            return app;
        }

        private sealed class FontCollection : IFontCollection
        {
            /// <summary>
            /// AddFont ignores the file name and alias and registers nothing here, unlike MAUI,
            /// whose font collection records each font so it can be found by its alias.
            /// </summary>
            public IFontCollection AddFont(string filename, string alias = null) => this;
        }

        /// <summary>
        /// Handlers added through this collection have no effect here, whereas MAUI's collection
        /// maps view types to their platform handlers.
        /// </summary>
        private sealed class HandlersCollection : IMauiHandlersCollection { }

        private sealed class PlatformApplication(IServiceProvider services) : IPlatformApplication
        {
            public IServiceProvider Services { get; } = services;
        }
    }

    public sealed class MauiApp : IDisposable
    {
        internal MauiApp(IServiceProvider services) => Services = services;

        public IServiceProvider Services { get; }

        public static MauiAppBuilder CreateBuilder() => MauiAppBuilder.Create();

        public void Dispose() => (Services as IDisposable)?.Dispose();
    }
}
