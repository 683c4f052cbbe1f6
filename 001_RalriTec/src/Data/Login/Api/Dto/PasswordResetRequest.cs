/*
 * Request body carrying the email address for a password reset call.
 */
namespace RalriTec.Data.Login.Api.Dto;

public class PasswordResetRequest
{
    public PasswordResetRequest(string email) => Email = email;

    public string Email { get; set; }
}
