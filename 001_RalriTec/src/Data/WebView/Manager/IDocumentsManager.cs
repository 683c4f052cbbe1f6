/*
 * Downloads a file from a URL using a cookie container and returns the FileEntity wrapped in a
 * Response.
 */
using System.Net;
using RalriTec.Common.Data.Api.Dto;
using RalriTec.Data.Entities.Documents;

namespace RalriTec.Data.WebView.Manager;

public interface IDocumentsManager
{
    Task<Response<FileEntity>> DownloadAsync(string url, CookieContainer cookies);
}
