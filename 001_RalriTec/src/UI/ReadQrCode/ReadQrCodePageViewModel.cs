/*
 * View model for a QR scanning page that completes with a QrCodeResponse as its result. Scanning
 * is switched on when the view appears and off when it disappears. On a detection it stops
 * scanning and checks the first value. An empty or invalid value yields an error response;
 * otherwise the manager fetches the response while a loading indicator shows. Going back completes
 * with null instead.
 */
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.Data.QrCode.Manager;
using RalriTec.Resources.Languages;
using ZXing.Net.Maui;

namespace RalriTec.UI.ReadQrCode;

public class ReadQrCodePageViewModel : BaseViewModelWithResult<QrCodeResponse>
{
    private const string Tag = "ReadQrCodePageViewModel";
    
    private readonly IQrCodeManager _qrCodeManager;

    /// <summary>
    /// Backing field for IsScanning; SetProperty raises the change notification only when the value
    /// actually changes.
    /// </summary>
    private bool _isScanning;
    public bool IsScanning
    {
        get => _isScanning;
        set => SetProperty(ref _isScanning, value);
    }
    
    public IRelayCommand GoBackCommand { get; }
    public IRelayCommand<BarcodeDetectionEventArgs> ScanResultCommand { get; }

    public override void OnViewAppearing()
    {
        LogService.LogInfo("ReadQrCodePageViewModel OnViewAppearing");
        base.OnViewAppearing();
        IsScanning = true;
    }

    public override void OnViewDisappearing()
    {
        LogService.LogInfo("ReadQrCodePageViewModel OnViewDisappearing");
        base.OnViewDisappearing();
        IsScanning = false;
    }

    public ReadQrCodePageViewModel(IQrCodeManager qrCodeManager)
    {
        _qrCodeManager = qrCodeManager;
        GoBackCommand = new RelayCommand(GoBack);
        ScanResultCommand = new RelayCommand<BarcodeDetectionEventArgs>(OnScanResult);
    }

    /// <summary>
    /// Async void because it runs as a command handler that nothing awaits, so every exception is
    /// caught and logged below rather than left unhandled; in that case no result is set.
    /// </summary>
    private async void OnScanResult(BarcodeDetectionEventArgs result)
    {
        try
        {
            LogService.LogInfo("ReadQrCodePageViewModel OnScanResult ENTER");
            // Cleared before any check, so every outcome, including a thrown exception, leaves
            // scanning off.
            IsScanning = false;
            // Only the first detected code is used; a null argument, null Results or an empty list
            // all give null here.
            var scannedValue = result?.Results?.FirstOrDefault()?.Value;
            if (scannedValue.IsNullOrEmpty())
            {
                LogService.LogInfo("ReadQrCodePageViewModel OnScanResult scannedValue IsNullOrEmpty");
                SetResult(new QrCodeResponse
                {
                    ErrorMessage = "Failed to process QR code, please try again."
                });
                return;
            }

            if (!scannedValue.IsValidQrCode())
            {
                LogService.LogInfo(
                    $"{Tag} {nameof(OnScanResult)} scannedValue ({scannedValue}) invalid");
                SetResult(new QrCodeResponse
                {
                    ErrorMessage = Strings.invalid_qr_code
                });
                return;
            }

            LogService.LogInfo("ReadQrCodePageViewModel OnScanResult scannedValue IsValidQrCode true");
            
            try
            {
                NavigationService.ShowLoading();

                SetResult(await _qrCodeManager.GetQrCodeResponseAsync(scannedValue));
            }
            finally
            {
                // In finally so the loader is hidden even when the manager throws; the exception
                // then reaches the outer catch.
                NavigationService.HideLoading();
            }
        }
        catch (Exception ex)
        {
            LogService.Log(ex);
        }
    }

    private void GoBack()
    {
        LogService.LogInfo("ReadQrCodePageViewModel GoBack");
        // Completes with null, unlike the failure paths above, which complete with a response
        // carrying an ErrorMessage.
        SetResult(null);
    }
}
