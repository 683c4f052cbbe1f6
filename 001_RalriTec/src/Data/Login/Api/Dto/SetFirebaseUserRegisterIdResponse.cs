/*
 * Server reply; registration counts as successful only when Result is exactly "ok".
 */
namespace RalriTec.Data.Login.Api.Dto;

public class SetFirebaseUserRegisterIdResponse
{
    public string Result { get; set; }
    public bool IsSuccessful => Result == "ok";
}
