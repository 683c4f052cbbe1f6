namespace RalriTec.Common.Data.Api.Dto;

public class ApiStatusResult
{
    public string StatusCode { get; set; }
    public string StatusMessage { get; set; }
    public bool IsSuccessful => int.TryParse(StatusCode, out var code) && code is >= 200 and < 300;
}
