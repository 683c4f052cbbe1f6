// Stand-in for Microsoft.Maui.Essentials' Microsoft.Maui.ApplicationModel.DataTransfer: clipboard and share sheet, recorded on StandIn.Phone.
using StandIn;

namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public static class Clipboard
{
    public static Task SetTextAsync(string text)
    {
        // Only recorded and printed; MAUI writes the device clipboard.
        Phone.Clipboard = text;
        Phone.Show($"Clipboard: {text}");
        return Task.CompletedTask;
    }
}

public class ShareFile
{
    public ShareFile(string fullPath) => FullPath = fullPath;
    public string FullPath { get; }
}

public class ShareMultipleFilesRequest
{
    public string Title { get; set; }
    public List<ShareFile> Files { get; set; } = new();
}

public static class Share
{
    public static Task RequestAsync(ShareMultipleFilesRequest request) => Open(request.Title, request.Files);

    static Task Open(string title, IEnumerable<ShareFile> files)
    {
        var paths = files.Where(f => f != null).Select(f => f.FullPath).ToList();
        // No sheet opens, unlike MAUI; paths are only recorded.
        lock (Phone.SharedFiles) Phone.SharedFiles.AddRange(paths);
        Phone.Show($"Share sheet: {title} ({string.Join(", ", paths.Select(Path.GetFileName))})");
        return Task.CompletedTask;
    }
}
