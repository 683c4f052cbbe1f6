/*
 * Resolves a scanned QR code string into a QrCodeResponse.
 */
using RalriTec.Data.QrCode.Api.Dto;

namespace RalriTec.Data.QrCode.Manager;

public interface IQrCodeManager
{
    Task<QrCodeResponse> GetQrCodeResponseAsync(string qrCode);
}
