/*
 * Sends a scanned QR code with the signed-in username to ITordaVexApi and always returns a
 * QrCodeResponse, never null.
 */
using RalriTec.Common.Data.Api.Services;
using RalriTec.Common.Data.Services;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.Resources.Languages;

namespace RalriTec.Data.QrCode.Manager;

public class QrCodeManager : IQrCodeManager
{
    private readonly ITordaVexApi _tordaVexApi;
    private readonly IAuthenticatorManager _authenticatorManager;
    private readonly ILogService _logService;

    public QrCodeManager(ITordaVexApi tordaVexApi, IAuthenticatorManager authenticatorManager, ILogService logService)
    {
        _tordaVexApi = tordaVexApi;
        _authenticatorManager = authenticatorManager;
        _logService = logService;
    }

    public async Task<QrCodeResponse> GetQrCodeResponseAsync(string qrCode)
    {
        var response = await _tordaVexApi.ScanQrCodeAsync(_authenticatorManager.Username, qrCode);
        // A success status with null content is treated as a failure.
        if (response.IsSuccessStatusCode && response.Content != null)
        {
            return response.Content;
        }

        // Logs the status code, then returns a response carrying only the general error message,
        // so callers check ErrorMessage rather than null.
        _logService.LogError($"{nameof(QrCodeManager)} {nameof(GetQrCodeResponseAsync)} {nameof(response.StatusCode)} {response.StatusCode}");
        return new QrCodeResponse { ErrorMessage = Strings.error_general };
    }
}
