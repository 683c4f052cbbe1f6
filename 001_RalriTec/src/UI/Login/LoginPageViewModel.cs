/*
 * Drives the login screen: it holds the typed credentials and an auto-login flag, and either sends
 * a fresh credential login or, when the authenticator already reports an authenticated user,
 * reuses that session behind a biometric check. Both paths end in NavigateToMainPageAsync, which
 * loads the menu items, marks the remembered selection and opens the main page. Auto-login can
 * start from OnViewAppearing, DoAutoLoginIfAuthorised, LoginAsync or the AutoLogin setter, partly
 * on background threads, so a one-slot semaphore and the _autoLoginResult flag keep it from
 * prompting or navigating again once it has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using RalriTec.Common.Data.Api.Dto;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Manager;
using RalriTec.Common.Data.Services;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.Login.PlatformService;
using RalriTec.Data.Menu.Manager;
using RalriTec.Data.Menu.Manager.Entity;
using RalriTec.Resources.Languages;
using RalriTec.UI.Menu;
using RalriTec.UI.WebView;

namespace RalriTec.UI.Login;

public class LoginPageViewModel : BaseViewModel
{
    private const string Tag = "LoginPageViewModel";
    /// <summary>
    /// Shown in the password field for an already-authenticated user; LoginAsync and
    /// DoAutoLoginIfAuthorised treat this exact value as meaning no new password was typed.
    /// </summary>
    private const string PasswordMask = "******";

    private readonly IFirebaseMessagingManager _firebaseMessagingManager;
    private readonly IAuthenticatorManager _authenticatorManager;
    private readonly ISessionManager _sessionManager;
    private readonly ILocalNotificationsService _localNotificationsService;
    private readonly IBiometricAuthenticationService _biometricAuthenticationService;
    private readonly IMainMenuManager _mainMenuManager;
    private readonly IPreferences _preferences;

    /// <summary>
    /// Becomes true only after biometrics and navigation both succeed. Nothing in this class resets
    /// it, so later AutoLoginAsync calls return without prompting.
    /// </summary>
    private bool _autoLoginResult;
    private string _username;
    private bool _autoLogin;
    /// <summary>
    /// Initial and maximum count of 1 lets only one AutoLoginAsync body run at a time.
    /// </summary>
    private readonly SemaphoreSlim _autoLoginSemaphore = new(1, 1);


    public LoginPageViewModel(
        IFirebaseMessagingManager firebaseMessagingManager,
        IAuthenticatorManager authenticatorManager,
        ISessionManager sessionManager,
        ILocalNotificationsService localNotificationsService,
        IBiometricAuthenticationService biometricAuthenticationService,
        IMainMenuManager mainMenuManager,
        IPreferences preferences)
    {
        _firebaseMessagingManager = firebaseMessagingManager;
        _authenticatorManager = authenticatorManager;
        _sessionManager = sessionManager;
        _localNotificationsService = localNotificationsService;
        _biometricAuthenticationService = biometricAuthenticationService;
        _mainMenuManager = mainMenuManager;
        _preferences = preferences;

        // Assigning the field rather than the AutoLogin property pre-fills the form without
        // triggering the setter's biometric prompt.
        _autoLogin = _authenticatorManager.IsAuthenticated;
        Username = _authenticatorManager.Username;
        // With a session the mask is shown, otherwise the password starts null.
        Password = _autoLogin ? PasswordMask : null;
        ForgotPasswordCommand = new RelayCommand(ForgotPassword);
        LoginCommand = CreateCommandWithLoading(LoginAsync);
    }

    public IAsyncRelayCommand LoginCommand { get; }
    public IRelayCommand ForgotPasswordCommand { get; }

    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    public string Password { get; set; }

    public bool AutoLogin
    {
        get => _autoLogin;
        set
        {
            // SetProperty returns true only on a real change, so the prompt runs only when the
            // flag switches to true. Turning it off just stores the value, and Task.Run keeps the
            // setter from waiting on the prompt.
            if (SetProperty(ref _autoLogin, value) && value)
            {
                _ = Task.Run(EnableAutoLoginAsync);
            }
        }
    }

    public string Version => $"{VersionTracking.CurrentVersion} ({VersionTracking.CurrentBuild})";


    public override void OnViewAppearing()
    {
        if (_authenticatorManager.IsAuthenticated)
        {
            _ = Task.Run(AutoLoginAsync);
        }
    }

    public async Task DoAutoLoginIfAuthorised()
    {
        LogService.LogInfo(
            $"{Tag} {nameof(DoAutoLoginIfAuthorised)}," +
            $" {nameof(_authenticatorManager.IsAuthenticated)} = {_authenticatorManager.IsAuthenticated}, " +
            $"Username == _authenticatorManager.Username = {Username == _authenticatorManager.Username}, " +
            $"Password == PasswordMask = {Password == PasswordMask}");

        // Example: session user "user1", Username still "user1" and Password empty or the mask
        // leads to auto-login. A changed name or a typed password skips it, leaving the login to
        // LoginCommand.
        if (_authenticatorManager.IsAuthenticated &&
            Username == _authenticatorManager.Username &&
            (Password.IsNullOrEmpty() || Password == PasswordMask))
        {
            await AutoLoginAsync();
        }
    }

    private async Task LoginAsync()
    {
        // password is empty and user was logged in
        if (Username.IsNullOrEmpty() || Password.IsNullOrEmpty() || Password == PasswordMask)
        {
            // Credentials are never sent here. An existing session is reused through biometrics,
            // and without one the tap does nothing.
            if (_authenticatorManager.IsAuthenticated)
            {
                await AutoLoginAsync();
            }

            return;
        }

        // The trimmed name is used for login, logging and push registration, while the Username
        // property keeps what was typed.
        string username = Username.Trim();
        Response<bool> result = await _authenticatorManager.LoginAsync(
            username,
            Password,
            AutoLogin);

        if (!result.IsSuccessful)
        {
            LogService.LogError($"{Tag} {nameof(LoginAsync)} {username} {result.Error}");
            NavigationService.ShowError(result.Error, result.SecondaryError);
            return;
        }

        LogService.LogInfo($"{Tag} {nameof(LoginAsync)} {username} successfully");


        await MainThread.InvokeOnMainThreadAsync(_localNotificationsService.CheckPermissionsAsync);

        // A fresh credential login clears the cached menu and removes the remembered menu
        // selection before navigating.
        await _mainMenuManager.InvalidateCacheAsync();
        _preferences.Remove(MainMenuViewModel.SelectedMenuItemKey);
        
        await NavigateToMainPageAsync();

        // Push registration starts only after navigation and is not awaited, so its outcome does
        // not affect the login.
        _ = Task.Run(() => _firebaseMessagingManager.RegisterAsync(username, Password));
    }

    private async Task AutoLoginAsync()
    {
        try
        {
            LogService.LogInfo($"{Tag} {nameof(AutoLoginAsync)}. START. {nameof(_autoLoginResult)} = {_autoLoginResult}");
            // Waiting inside try means finally always releases the slot, including on the early
            // return below.
            await _autoLoginSemaphore.WaitAsync();

            if (_autoLoginResult)
            {
                return;
            }

            // Navigation is attempted only after biometrics pass. If it fails, the flag drops back
            // to false, so a later appearance can retry.
            _autoLoginResult = await DoBiometricAuthenticationAsync();

            LogService.LogInfo(
                $"{Tag} {nameof(AutoLoginAsync)}. {nameof(_autoLoginResult)} = {_autoLoginResult}");
            if (_autoLoginResult)
            {
                _autoLoginResult = await NavigateToMainPageAsync();
            }
        }
        finally
        {
            LogService.LogInfo("LoginPageViewModel AutoLoginAsync END");
            _autoLoginSemaphore.Release();
        }
    }


    private async Task EnableAutoLoginAsync()
    {
        // The field is set directly, bypassing SetProperty, so the change notification is raised
        // by hand. The flag ends true only if the biometric check passes.
        _autoLogin = await DoBiometricAuthenticationAsync();
        OnPropertyChanged(nameof(AutoLogin));

        // LoginCommand then runs on the main thread whatever the result. With the mask, LoginAsync
        // routes it to AutoLoginAsync; with a typed password, it sends the credentials.
        await MainThread.InvokeOnMainThreadAsync(async () => { await LoginCommand.ExecuteAsync(null); });
    }

    private Task<bool> DoBiometricAuthenticationAsync()
    {
        LogService.LogInfo("LoginPageViewModel AuthenticateAsync");
        return _biometricAuthenticationService.AuthenticateAsync();
    }

    private void ForgotPassword()
    {
        NavigationService.NavigateToForgotPasswordPage();
    }

    private async Task<bool> NavigateToMainPageAsync()
    {
        try
        {
            var menuItems = await _mainMenuManager.GetMainMenuItemEntities();
            // An empty or null menu shows an error and returns false, leaving the user on the
            // login page.
            if (menuItems is null || menuItems.Count == 0)
            {
                // Should never be here
                LogService.LogError("LoginPageViewModel NavigateToMainPageAsync NO MENU ITEMS");
                NavigationService.ShowError("Server error. Please, try again.", null);
                return false;
            }

            SetSelectedMenu(menuItems);

            LogMenuItems(menuItems);

            NavigationService.NavigateToMainPage(new MainMenuNavigationArgs(menuItems));
            return true;
        }
        catch (Exception ex)
        {
            LogService.LogError($"LoginPageViewModel NavigateToMainPageAsync");
            ex.Log();
            NavigationService.ShowError(Strings.error_general);
            return false;
        }
    }

    private void SetSelectedMenu(IList<MainMenuItemEntity> menuItems)
    {
        // Falls back to WebViewPageViewModel.DefaultMenuItem when nothing is stored. Example: a
        // stored id of 3 marks the item with MenuId 3, and with no match no item is marked.
        int selectedMenuId = Preferences.Get(MainMenuViewModel.SelectedMenuItemKey, WebViewPageViewModel.DefaultMenuItem);
        MainMenuItemEntity selectedMenu = menuItems.FirstOrDefault(menuItem => menuItem.MenuId == selectedMenuId);
        if (selectedMenu is not null)
        {
            selectedMenu.IsSelected = true;
        }
    }

    private void LogMenuItems(IList<MainMenuItemEntity> menuItems)
    {
        LogService.LogInfo($"{Tag} {nameof(NavigateToMainPageAsync)} menuItems.Count={menuItems.Count}");
        foreach (var menuItem in menuItems)
        {
            LogService.LogInfo(
                $"{Tag} {nameof(NavigateToMainPageAsync)} MenuId={menuItem.MenuId}, Url={menuItem.Url}");
        }
    }
}
