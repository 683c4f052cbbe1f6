// Stand-in for Microsoft.Maui.Essentials' MainThread: every call runs on the calling thread.
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    /// <summary>
    /// Runs inline even off the UI thread, unlike MAUI.
    /// </summary>
    public static void BeginInvokeOnMainThread(Action action) => action();

    public static Task InvokeOnMainThreadAsync(Action action)
    {
        try { action(); return Task.CompletedTask; }
        catch (Exception e) { return Task.FromException(e); }
    }

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
    {
        try { return funcTask(); }
        catch (Exception e) { return Task.FromException(e); }
    }
}
