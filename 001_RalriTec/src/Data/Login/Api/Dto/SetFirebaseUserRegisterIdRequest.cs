/*
 * Request that ties a messaging registration id to a user on the server. FirebaseMessagingManager
 * builds it and sends it to the Android or the general endpoint.
 */
using Refit;
using System.Text.Json.Serialization;

namespace RalriTec.Data.Login.Api.Dto;

public class SetFirebaseUserRegisterIdRequest
{
    public SetFirebaseUserRegisterIdRequest(string userId, string password, string registerId)
    {
        UserId = userId;
        Password = password;
        RegisterId = registerId;
    }

    [AliasAs("userId")]
    public string UserId { get; }

    [AliasAs("password")]
    public string Password { get; }

    [AliasAs("registerId")]
    public string RegisterId { get; }

    /// <summary>
    /// Always the string "true"; both attributes keep the name is_enabled for Refit aliasing and
    /// System.Text.Json.
    /// </summary>
    [JsonPropertyName("is_enabled")]
    [AliasAs("is_enabled")]
    public string IsEnabled { get; } = "true";
}
