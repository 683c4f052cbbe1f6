/*
 * Holds login credentials that Refit sends under the aliases u, p and p2; the constructor puts the
 * same password in both p and p2.
 */
using Refit;

namespace RalriTec.Data.Login.Api.Dto;

public class LoginRequest
{
    public LoginRequest(string username, string password)
    {
        Username = username;
        Password = password;
        Password2 = password;
    }

    [AliasAs("u")]
    public string Username { get; }

    [AliasAs("p")]
    public string Password { get; }

    [AliasAs("p2")]
    public string Password2 { get; }
}
