/*
 * Downloads a file over HTTP into the app cache directory, sending along cookies from a
 * CookieContainer, and wraps the result in Response<FileEntity>. Every failure, whether a bad
 * status or an exception, is logged and becomes a Fail carrying the general error text.
 */
using System.Net;
using RalriTec.Common.Data.Api.Dto;
using RalriTec.Common.Data.Api.Handlers;
using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Services;
using RalriTec.Data.Entities.Documents;
using RalriTec.Resources.Languages;

namespace RalriTec.Data.WebView.Manager;

public class DocumentsManager : IDocumentsManager
{
    private readonly IHttpMessageHandlerProvider _httpMessageHandlerProvider;
    private readonly ILogService _logService;

    public DocumentsManager(IHttpMessageHandlerProvider httpMessageHandlerProvider, ILogService logService)
    {
        _httpMessageHandlerProvider = httpMessageHandlerProvider;
        _logService = logService;
    }

    public async Task<Response<FileEntity>> DownloadAsync(string url, CookieContainer cookies)
    {
        try
        {
            // Disposing the client also disposes the handler, so the provider must hand out a new
            // handler on each call.
            using var client = new HttpClient(_httpMessageHandlerProvider.CreateHttpMessageHandler());
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Null when no container is given; an empty header is skipped below.
            var cookieHeader = cookies?.GetCookieHeader(request.RequestUri!);
            if (cookieHeader.NotNullNorEmpty())
            {
                request.Headers.Add("Cookie", cookieHeader);
            }

            using var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                _logService.LogError($"{nameof(DocumentsManager)} {nameof(DownloadAsync)} {nameof(response.StatusCode)} {response.StatusCode}");
                return Response<FileEntity>.Fail(Strings.error_general);
            }

            var headers = response.Content.Headers;
            // Prefers filename* over filename, trims quotes and keeps only the last path segment,
            // so a name that contains directories still lands directly in the cache directory.
            var fileName = Path.GetFileName((headers.ContentDisposition?.FileNameStar ?? headers.ContentDisposition?.FileName)?.Trim('"'));
            if (fileName.IsNullOrEmpty())
            {
                // Falls back to the last segment of the URL path, so a URL ending in
                // "/files/report.pdf?x=1" gives "report.pdf".
                fileName = Path.GetFileName(request.RequestUri!.LocalPath);
            }

            var path = Path.Combine(FileSystem.CacheDirectory, fileName.IsNullOrEmpty() ? "document" : fileName);
            // File.Create overwrites any earlier download with the same name.
            await using (var file = File.Create(path))
            {
                await response.Content.CopyToAsync(file);
            }

            return Response<FileEntity>.Success(new FileEntity(path, headers.ContentType?.MediaType ?? "application/octet-stream"));
        }
        catch (Exception e)
        {
            _logService.Log(e);
            return Response<FileEntity>.Fail(Strings.error_general);
        }
    }
}
