/*
 * Server reply to a scanned QR code: a redirect target or a message.
 */
namespace RalriTec.Data.QrCode.Api.Dto;

public class QrCodeResponse
{
    public string RedirectUrl { get; set; }
    public string ErrorMessage { get; set; }
    public string SuccessMessage { get; set; }
}
