using RalriTec.Common.Data.Api.Services;
using RalriTec.Common.Data.Extensions;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.QrCode.Api.Dto;
using RalriTec.Resources.Languages;

namespace RalriTec.Data.QrCode.Manager;

public class QrCodeManager : IQrCodeManager
{
    private readonly ITordaVexApi _tordaVexApi;
    private readonly IAuthenticatorManager _authenticatorManager;

    public QrCodeManager(ITordaVexApi tordaVexApi, IAuthenticatorManager authenticatorManager)
    {
        _tordaVexApi = tordaVexApi;
        _authenticatorManager = authenticatorManager;
    }

    public async Task<QrCodeResponse> GetQrCodeResponseAsync(string qrCode)
    {
        try
        {
            var response = await _tordaVexApi.ScanQrCodeAsync(_authenticatorManager.Username, qrCode);
            if (response.IsSuccessStatusCode && response.Content != null)
            {
                return response.Content;
            }
        }
        catch (Exception e)
        {
            e.Log();
        }

        return new QrCodeResponse { ErrorMessage = Strings.error_general };
    }
}
