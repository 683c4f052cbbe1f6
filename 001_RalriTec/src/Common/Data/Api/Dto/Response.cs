/*
 * Wraps an operation's outcome: Success sets the flag and content, while Fail leaves IsSuccessful
 * false and Content at its default, carrying one or two error messages.
 */
namespace RalriTec.Common.Data.Api.Dto;

public class Response<T>
{
    public bool IsSuccessful { get; private init; }
    public T Content { get; private init; }
    public string Error { get; private init; }
    public string SecondaryError { get; private init; }

    public static Response<T> Success(T content) => new() { IsSuccessful = true, Content = content };

    public static Response<T> Fail(string error, string secondaryError = null) =>
        new() { Error = error, SecondaryError = secondaryError };
}
