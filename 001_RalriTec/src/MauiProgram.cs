using Microsoft.Extensions.Logging;
using Plugin.LocalNotification;
#if WINDOWS
using Microsoft.Maui.Controls.Handlers.Items;
#elif ANDROID
using Android.Graphics;
using Android.Graphics.Drawables;
using CommunityToolkit.Maui;
using Microsoft.Maui.Controls.Compatibility.Hosting;
using Microsoft.Maui.Handlers;
using RalriTec.Common.UI.Controls;
using RalriTec.Platforms.Android.Renderers;
using RalriTec.ViewModels;
using UI.Components.Buttons;
using UI.Components.Inputs;
#else
using Microsoft.Maui.Controls.Handlers.Items;
#endif

using Mopups.PreBaked.Services;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Services;
using RalriTec.UI.ClinicalHours.Edit;
using RalriTec.UI.ClinicalHours.FilterPages;
using RalriTec.UI.ClinicalHours.Submit;
using RalriTec.UI.ClinicalHours.Violations;
using RalriTec.UI.Geofencing.ActivityInProgress;
using RalriTec.UI.Geofencing.EditRecord;
using RalriTec.UI.Geofencing.LocationRecords;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.UI.LocationPermissions;
using RalriTec.UI.Login;
using RalriTec.UI.Login.ForgotPassword;
using RalriTec.UI.Menu;
using RalriTec.UI.ReadQrCode;
using RalriTec.UI.SelectActivityType;
using RalriTec.UI.WebView;

namespace RalriTec;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp(IoCContainerFactory.IPlatformInitializer platformInitializer)
    {
        RegisterDatePickerHandler();

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureLocalNotification()
            .ConfigureFonts(AddFonts)
            .ConfigureMauiHandlers(ConfigureMauiHandlers);

        IoCContainerFactory.RegisterDependencies(builder.Services, platformInitializer);
        RegisterViews(builder.Services);

        var app = builder.Build();
        ServiceHelper.Initialize(app.Services);
        return app;
    }

    private static void RegisterViews(IServiceCollection services)
    {
        services.AddSingleton(PreBakedMopupService.GetInstance());
        services.AddSingleton<INavigationService, NavigationService>();

        services.AddTransient<LoginPage>();
        services.AddTransient<LoginPageViewModel>();
        services.AddTransient<ForgotPasswordPage>();
        services.AddTransient<ForgotPasswordPageViewModel>();
        services.AddTransient<WebViewPage>();
        services.AddTransient<WebViewPageViewModel>();
        services.AddTransient<MainMenuViewModel>();
        services.AddTransient<GeofencingTabsPage>();
        services.AddTransient<GeofencingTabsPageViewModel>();
        services.AddTransient<GeofencingLocationRecords>();
        services.AddTransient<GeofencingLocationRecordsViewModel>();
        services.AddTransient<SubmitClinicalHoursPage>();
        services.AddTransient<SubmitClinicalHoursPageViewModel>();
        services.AddTransient<EditRecordPageViewModel>();
        services.AddTransient<ActivityInProgressPageViewModel>();
        services.AddTransient<SelectActivityTypePageViewModel>();
        services.AddTransient<LocationPermissionsPageViewModel>();
        services.AddTransient<ReadQrCodePageViewModel>();
        services.AddTransient<ActivitiesFilterPageViewModel>();
        services.AddTransient<ViolationsListPageViewModel>();
        services.AddTransient<EditUserTimesheetPageViewModel>();
    }

    private static MauiAppBuilder ConfigureLocalNotification(this MauiAppBuilder builder)
    {
        return builder.UseLocalNotification();
    }

    private static void ConfigureMauiHandlers(IMauiHandlersCollection handlers)
    {
        #if ANDROID
        handlers.AddCompatibilityRenderer(
            typeof(TordaVexWebView),
            typeof(TordaVexWebViewRenderer));
        
        handlers.AddHandler<TordaVexMap, TordaVexMapHandler>();
        #endif
    }

    private static void RegisterDatePickerHandler()
    {
#if ANDROID
        DatePickerHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
        {
            handler.PlatformView.SetPadding(0, 0, 0, 0); // Android 10 fails transparency for TextView color.
            handler.PlatformView.Background = null; // Android 10 fails transparency for underline of EditText.
            handler.PlatformView.SetBackgroundColor(Android.Graphics.Color.Transparent);
        });
        TimePickerHandler.Mapper.AppendToMapping("TextCenter", (handler, view) =>
        {
        });

        EntryHandler.Mapper.AppendToMapping("Custom", (handler, view) =>
        {
            handler.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
        });
#endif
    }

    private static void AddFonts(IFontCollection fonts)
    {
        fonts.AddFont("HubotSans-ExtraLight.ttf", "HubotSansExtraLight");
        fonts.AddFont("HubotSans-Light.ttf", "HubotSansLight");
        fonts.AddFont("HubotSans-Regular.ttf", "HubotSansRegular");
        fonts.AddFont("HubotSans-Medium.ttf", "HubotSansMedium");
        fonts.AddFont("HubotSans-SemiBold.ttf", "HubotSansSemiBold");
        fonts.AddFont("HubotSans-Bold.ttf", "HubotSansBold");
        fonts.AddFont("HubotSans-ExtraBold.ttf", "HubotSansExtraBold");
    }
}
