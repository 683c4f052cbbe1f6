/*
 * Backs the app's flyout main menu. Prepare receives the menu items, and each item's IsSelected
 * flag marks the current page. Tapping an item opens a native page through a Shell route, or moves
 * to the shared web view page, waits for it to initialise and tells it which URL to load. Opening
 * the flyout reloads the per-item counters. WebViewNavigatedMessage broadcasts keep the
 * highlighted item in step with whatever the web view actually shows, and the remaining commands
 * handle logout, settings and the QR scan flow.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Storage;
using RalriTec.Common.Data;
using Constants = RalriTec.Common.Data.Constants;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Manager;
using RalriTec.Common.Data.Messages;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.Menu.Manager;
using RalriTec.Data.Menu.Manager.Entity;
using RalriTec.UI.WebView;

namespace RalriTec.UI.Menu;

/// <summary>
/// Carries the list of menu entries that Prepare copies into MenuItemModels.
/// </summary>
public class MainMenuNavigationArgs(IList<MainMenuItemEntity> menuItems)
{
    public IList<MainMenuItemEntity> MenuItems { get; } = menuItems;
}

public class MainMenuViewModel : BaseViewModel<MainMenuNavigationArgs>
{
    private const string Tag = "MainMenuViewModel";
    private readonly IAuthenticatorManager _authenticatorManager;
    private readonly ISessionManager _sessionManager;
    private readonly IMainMenuManager _mainMenuManager;
    private readonly IMainMenuItemsCountManager _mainMenuCounterManager;
    private readonly IGeofencingManager _geofencingManager;
    private readonly IPreferences _preferences;

    /// <summary>
    /// Each LoadCounters call cancels the previous source and replaces it, so if the flyout is
    /// opened again while counts are loading, the older request's token is cancelled.
    /// </summary>
    private CancellationTokenSource _countsCts;

    /// <summary>
    /// Prepare replaces this collection as a whole instead of changing the existing one.
    /// </summary>
    public ObservableCollection<MainMenuItemEntity> MenuItemModels { get; private set; } = [];

    public MainMenuViewModel(IAuthenticatorManager authenticatorManager, 
        ISessionManager sessionManager, 
        IMainMenuManager mainMenuManager,
        IMainMenuItemsCountManager mainMenuCounterManager, 
        IGeofencingManager geofencingManager,
        IPreferences preferences)
    {
        _authenticatorManager = authenticatorManager;
        _sessionManager = sessionManager;
        _mainMenuManager = mainMenuManager;
        _mainMenuCounterManager = mainMenuCounterManager;
        _geofencingManager = geofencingManager;
        _preferences = preferences;

        CloseCommand = new AsyncRelayCommand(DoClose);
        LogOutCommand = new AsyncRelayCommand(DoLogOut);
        SettingsCommand = new AsyncRelayCommand(DoSettings);
        ItemClickedCommand = new RelayCommand<MainMenuItemEntity>(ItemClicked);
        
        // Web view navigations can come from links inside the page rather than from this menu, so
        // the handler updates the highlighted item from the reported URL.
        WeakReferenceMessenger.Default.Register<WebViewNavigatedMessage>(this,
            (_, message) =>
            {
                OnWebViewNavigated(message.Value);
            });
    }

    /// <summary>
    /// nameof resolves to "SelectedMenuItem", which is the preferences key the clicked item's
    /// MenuId is stored under.
    /// </summary>
    public static string SelectedMenuItemKey => nameof(SelectedMenuItem);
    
    private bool _flyoutIsPresented;

    public bool FlyoutIsPresented
    {
        get => _flyoutIsPresented;
        set
        {
            // SetProperty returns true only when the value actually changes, so assigning true
            // while the flyout is already open does not reload the counters.
            if (SetProperty(ref _flyoutIsPresented, value))
            {
                LogService.LogInfo($"{Tag} {nameof(FlyoutIsPresented)} {FlyoutIsPresented}");
                 if (value)
                 {
                     // Counters load on a thread-pool thread, so opening the flyout is not held up
                     // by the fetch.
                     Task.Run(LoadCounters);
                 }
            }
        }
    }
    
    /// <summary>
    /// Returns a value only while Shell's current page is a WebViewPage that has a view model. Any
    /// other page, a null Shell.Current or an exception gives null, so callers must be ready for
    /// null.
    /// </summary>
    WebViewPageViewModel? WebViewPageViewModel
    {
        get
        {
            try
            {
                if (Shell.Current is AppShell { CurrentPage: WebViewPage { ViewModel: {} webViewPageViewModel} })
                {
                    return webViewPageViewModel;
                }
                LogService.LogError("MainMenuViewModel WebViewPageViewModel get null");
                return null;
            }
            catch (Exception e)
            {
                LogService.LogError("MainMenuViewModel WebViewPageViewModel get error:");
                e.Log();
                return null;
            }
        }
    }

    public IRelayCommand CloseCommand { get; }
    public IRelayCommand LogOutCommand { get; }
    public IRelayCommand SettingsCommand { get; }
    public IRelayCommand<MainMenuItemEntity> ItemClickedCommand { get; set; }

    /// <summary>
    /// Worked out from the items' IsSelected flags each time it is read. Because selection code
    /// always calls DeselectMenuItems first, at most one flag is expected to be set.
    /// </summary>
    public MainMenuItemEntity? SelectedMenuItem => MenuItemModels.FirstOrDefault(menuItem => menuItem.IsSelected);

    private MainMenuItemEntity? _selected;
    /// <summary>
    /// Stored separately from the IsSelected flags, and cleared to null after each handled click
    /// and after Settings.
    /// </summary>
    public MainMenuItemEntity? Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }
    
    public override void Prepare(MainMenuNavigationArgs navigationArgs)
    {
        MenuItemModels = new ObservableCollection<MainMenuItemEntity>(navigationArgs.MenuItems);
    }
    
    /// <summary>
    /// When the remembered item is a native page, appearing sends the user back to that native
    /// route.
    /// </summary>
    public override void OnViewAppearing()
    {
        LogService.LogInfo("MainMenuViewModel OnViewAppearing");
        if (SelectedMenuItem != null && SelectedMenuItem.MenuId.IsNative())
        {
            HandleNativePages(SelectedMenuItem);
        }
    }

    /// <summary>
    /// Polls every 100 ms with no timeout until the web view page is current, then waits for its
    /// InitializationTask. Callers can therefore call Navigate on WebViewPageViewModel straight
    /// after this returns.
    /// </summary>
    private async Task WebViewInitTask()
    {
        LogService.LogInfo("MainMenuViewModel WebViewInitTask ENTER");
        while (WebViewPageViewModel == null)
        {
            await Task.Delay(100);
        }
        LogService.LogInfo("MainMenuViewModel WebViewInitTask WebViewPageViewModel is not null");
        await WebViewPageViewModel.InitializationTask;
        LogService.LogInfo("MainMenuViewModel WebViewInitTask EXIT");
    }

    /// <summary>
    /// The checks run in order. First, a URL that contains the selected item's Url, or the settings
    /// route, counts as the expected page finishing loading: WebViewLoadedMessage is sent and the
    /// selection is left as it is. Because &amp;&amp; binds tighter than ||, the settings check
    /// applies even when nothing is selected.
    /// </summary>
    private void OnWebViewNavigated(string? url)
    {
        LogService.LogInfo($"{Tag} {nameof(OnWebViewNavigated)} {nameof(url)} {url}");
        if (url == null)
        {
            LogService.LogWarn("MainMenuViewModel OnWebViewNavigated url null");
            return;
        }

        if (SelectedMenuItem != null && url.Contains(SelectedMenuItem.Url) ||
            url.Contains(Constants.UrlConstants.Route.Settings))
        {
            LogService.LogInfo("MainMenuViewModel OnWebViewNavigated send WebViewLoadedMessage");
            WeakReferenceMessenger.Default.Send(new WebViewLoadedMessage(true));
            return;
        }

        // While a native item is selected, web view navigations must not take the highlight away
        // from it.
        if (SelectedMenuItem != null && SelectedMenuItem.MenuId.IsNative())
        {
            LogService.LogInfo("MainMenuViewModel OnWebViewNavigated SelectedMenuItem is native");
            return;
        }
        
        // Substring match in list order, so the first item whose Url appears anywhere in the URL
        // wins. For example, items with Urls "/a" and "/a/b" both match ".../a/b", and the earlier
        // item in the list is picked.
        var currentMenuItem = MenuItemModels.FirstOrDefault(item => url.Contains(item.Url));
        if (currentMenuItem == null)
        {
            LogService.LogInfo("MainMenuViewModel OnWebViewNavigated currentMenuItem null");
            return;
        }
        
        LogService.LogInfo($"{Tag} {nameof(OnWebViewNavigated)} {nameof(currentMenuItem)} id={currentMenuItem.MenuId}, url={currentMenuItem.Url}");
        DeselectMenuItems();
        currentMenuItem.IsSelected = true;
    }

    /// <summary>
    /// Clears every flag first. If no item has the id, the menu is left with nothing selected.
    /// </summary>
    private void SelectMenuItem(int menuItemId)
    {
        DeselectMenuItems();
        
        var initialMenuItem = MenuItemModels?.FirstOrDefault(menuItem => menuItem.MenuId == menuItemId);
        if (initialMenuItem != null)
        {
            LogService.LogError($"{Tag} {nameof(SelectMenuItem)} {nameof(initialMenuItem)} {initialMenuItem.MenuId}");
            initialMenuItem.IsSelected = true;
        }
        else
        {
            LogService.LogError($"MainMenuViewModel SelectMenuItem menuItemId not found in {nameof(MenuItemModels)}");
        }
    }

    private void DeselectMenuItems()
    {
        foreach (var menuItem in MenuItemModels.Where(menuItem => menuItem.IsSelected == true))
        {
            menuItem.IsSelected = false;
        }
    }

    /// <summary>
    /// Each item gets the count whose MenuId matches its own, or 0 when the response has none. For
    /// example, counts [{3,5}] on items 3 and 7 give 5 and 0. The ReviewMyQuickPassLog item then
    /// has its value replaced by the geofencing count. Errors are logged and not passed on.
    /// </summary>
    private async Task LoadCounters()
    {
        LogService.LogInfo("MainMenuViewModel LoadCounters ENTER");
        try
        {
            _countsCts?.Cancel();
            _countsCts = new CancellationTokenSource();
            
            // Fetch main counters
            IList<MainMenuItemCountEntity>? menuItemsCount = await _mainMenuCounterManager.GetMainMenuItemsCount(_countsCts.Token);
            if (menuItemsCount == null)
            {
                LogService.LogError("MainMenuViewModel LoadCounters GetMainMenuItemsCount null");
                return;
            }
            // Set counters to main menu items
            foreach (var menuItemModel in MenuItemModels)
            {
                var menuItemCountModel = menuItemsCount.FirstOrDefault(m => m.MenuId == menuItemModel.MenuId);
                if (menuItemCountModel != null)
                {
                    menuItemModel.CounterValue = menuItemCountModel.Count;
                }
                else
                {
                    menuItemModel.CounterValue = 0;
                }
                if (menuItemModel.MenuIdType == MainMenuIdType.ReviewMyQuickPassLog) // Update Geo counter
                {
                    menuItemModel.CounterValue = await _geofencingManager.GetMenuCountAsync();
                }
                LogService.LogInfo($"{Tag} {nameof(LoadCounters)} {menuItemModel.MenuId} count = {menuItemModel.CounterValue}");
            }
        }
        catch (Exception e)
        {
            LogService.LogError("MainMenuViewModel LoadCounters ERROR:");
            e.Log();
        }
    }

    private Task DoClose()
    {
        LogService.LogInfo("MainMenuViewModel DoClose");
        CloseMenu();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Steps must run in this order: route to the web view, wait for its view model, then navigate
    /// to the settings URL. OnWebViewNavigated later recognises that URL as loaded. Afterwards no
    /// menu item stays highlighted.
    /// </summary>
    private async Task DoSettings()
    {
        LogService.LogInfo("MainMenuViewModel DoSettings");
        await Shell.Current.GoToAsync("//main/webView");
        
        await WebViewInitTask();

        var urlForNavigation = Constants.UrlConstants.GetUrlWithBase(Constants.UrlConstants.Route.Settings);
        WebViewPageViewModel.Navigate(urlForNavigation);
        
        CloseMenu();
        DeselectMenuItems();
        Selected = null;
    }

    /// <summary>
    /// Ends the session before logging out and returning to the login page.
    /// </summary>
    private Task DoLogOut()
    {
        LogService.LogInfo("MainMenuViewModel DoLogOut");
        _sessionManager.EndSession();
        _authenticatorManager.LogOut(true);
        NavigationService.NavigateToLoginPage();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Has three outcomes. Tapping the already selected item reloads the web view. Tapping the QR
    /// entry starts scanning and leaves the selection unchanged. Any other item becomes selected,
    /// its MenuId is saved, and its page is opened. Both async calls are started without being
    /// awaited, so the menu closes at once while navigation goes on.
    /// </summary>
    private void ItemClicked(MainMenuItemEntity? menuItemModel)
    {
        if (menuItemModel == null)
        {
            LogService.LogWarn("MainMenuViewModel ItemClicked menuItemModel is null");
            return;
        }

        LogService.LogInfo($"{Tag} {nameof(ItemClicked)} {nameof(menuItemModel.MenuId)} = {menuItemModel.MenuId}");

        if (menuItemModel == SelectedMenuItem)
        {
            LogService.LogInfo("MainMenuViewModel ItemClicked menuItemModel = SelectedMenuItem");
            WebViewPageViewModel?.Reload();
        }
        else if (menuItemModel.MenuIdType == MainMenuIdType.ScanQRCode)
        {
            LogService.LogInfo("MainMenuViewModel ItemClicked ReadQrCodeAsync");
            ReadQrCodeAsync();
        }
        else
        {
            SelectMenuItem(menuItemModel.MenuId);
            _preferences.Set(SelectedMenuItemKey, SelectedMenuItem.MenuId, null);
            OpenPageFor(menuItemModel);
        }
        
        CloseMenu();
        Selected = null;
    }

    /// <summary>
    /// Only ReviewMyQuickPassLog and SubmitClinicalHours are mapped to Shell routes. Any other item
    /// type does nothing here.
    /// </summary>
    private async Task HandleNativePages(MainMenuItemEntity menuItemModel)
    {
        if (menuItemModel.MenuIdType == MainMenuIdType.ReviewMyQuickPassLog)
        {
            LogService.LogInfo("MainMenuViewModel OpenPageFor myQuickPass");
            await Shell.Current.GoToAsync("//myQuickPass");
        }
        else if (menuItemModel.MenuIdType == MainMenuIdType.SubmitClinicalHours)
        {
            LogService.LogInfo("MainMenuViewModel OpenPageFor submitClinicalHours");
            await Shell.Current.GoToAsync("//submitClinicalHours");
        }
    }

    /// <summary>
    /// Native ids go to their Shell route. Everything else goes to the web view and loads the
    /// item's UrlForNavigation once the web view has initialised.
    /// </summary>
    private async Task OpenPageFor(MainMenuItemEntity menuItemModel, Func<Task>? webViewInit = null)
    {
        LogService.LogInfo($"{Tag} {nameof(OpenPageFor)} {menuItemModel.MenuId}");
        if (menuItemModel.MenuId.IsNative())
        {
            await HandleNativePages(menuItemModel);
        }
        else
        {
            LogService.LogInfo("MainMenuViewModel OpenPageFor main/webView");
            await Shell.Current.GoToAsync("//main/webView");
            await WebViewInitTask();
            
            LogService.LogError($"{Tag} {nameof(OpenPageFor)} {nameof(WebViewPageViewModel)} navigate to {menuItemModel.UrlForNavigation}");
            WebViewPageViewModel.Navigate(menuItemModel.UrlForNavigation);
        }
    }

    /// <summary>
    /// A null result means nothing was scanned, and the method returns. Otherwise the redirect,
    /// error and success fields are checked independently, so a single response can both redirect
    /// the web view and show a message.
    /// </summary>
    private async Task ReadQrCodeAsync()
    {
        LogService.LogInfo("MainMenuViewModel ReadQrCodeAsync");
        var qrCodeResponse = await NavigationService.NavigateToReadQrCodePageWithResultAsync();
        if (qrCodeResponse == null)
        {
            LogService.LogInfo("MainMenuViewModel ReadQrCodeAsync qrCodeResponse is default; go back");
            return;
        }
        if (qrCodeResponse.RedirectUrl.NotNullNorEmpty())
        {
            LogService.LogInfo($"{Tag} {nameof(ReadQrCodeAsync)} qrCodeResponse.RedirectUrl {qrCodeResponse.RedirectUrl}");
            await Shell.Current.GoToAsync("//main/webView");
            await WebViewInitTask();
            WebViewPageViewModel?.Navigate(qrCodeResponse.RedirectUrl);
        }
        if (qrCodeResponse.ErrorMessage.NotNullNorEmpty())
        {
            NavigationService.ShowError(qrCodeResponse.ErrorMessage, null);
        }
        if (qrCodeResponse.SuccessMessage.NotNullNorEmpty())
        {
            NavigationService.ShowSuccessPopup(qrCodeResponse.SuccessMessage, 5000);
        }
    }

    /// <summary>
    /// Closes the flyout by setting the Shell's own property directly.
    /// </summary>
    private void CloseMenu()
    {
        Shell.Current.FlyoutIsPresented = false;
    }
}
