/*
 * Holds a status code and message as text; a code that fails to parse becomes 0, so only codes
 * parsing to 200–299 count as success.
 */
namespace RalriTec.Common.Data.Api.Dto;

public class ApiStatusResult
{
    public string StatusCode { get; set; }
    public string StatusMessage { get; set; }

    public bool IsSuccessful
    {
        get
        {
            int.TryParse(StatusCode, out var statusCode);
            return statusCode >= 200 && statusCode < 300;
        }
    }
}
