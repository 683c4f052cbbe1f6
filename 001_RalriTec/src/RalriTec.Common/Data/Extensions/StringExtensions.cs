namespace RalriTec.Common.Data.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    public static bool NotNullNorEmpty(this string value) => !string.IsNullOrEmpty(value);

    // A ClinicalHours code is the id the server looks up (/ScanQRCode/Result2?id=): letters, digits, '-' or '_' only,
    // so links, text, Wi-Fi or contact codes are refused before any request.
    public static bool IsValidQrCode(this string value) =>
        value.NotNullNorEmpty() && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');
}
