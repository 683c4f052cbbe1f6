/*
 * Abstracts creating the HttpMessageHandler that an HttpClient is built around.
 */
namespace RalriTec.Common.Data.Api.Handlers;

public interface IHttpMessageHandlerProvider
{
    HttpMessageHandler CreateHttpMessageHandler();
}
