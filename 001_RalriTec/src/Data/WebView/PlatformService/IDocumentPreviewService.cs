/*
 * Platform hook that opens a preview of a given FileEntity.
 */
using RalriTec.Data.Entities.Documents;

namespace RalriTec.Data.WebView.PlatformService;

public interface IDocumentPreviewService
{
    void Preview(FileEntity file);
}
