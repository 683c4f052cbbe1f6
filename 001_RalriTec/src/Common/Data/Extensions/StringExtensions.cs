/*
 * Null-or-empty string helpers plus a QR code format check.
 */
namespace RalriTec.Common.Data.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    public static bool NotNullNorEmpty(this string value) => !string.IsNullOrEmpty(value);

    /// <summary>
    /// Valid means non-empty and containing only ASCII letters, digits, '-' or '_', so "ab-1_C"
    /// passes and "ab 1" fails.
    /// </summary>
    public static bool IsValidQrCode(this string value) =>
        value.NotNullNorEmpty() && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');
}
