// Stand-in for when Microsoft.Maui.Controls raises VisualElement.Loaded: at once when attached, but a view attached inside a view
// that has not been laid out yet is loaded when the layout pass that first places it is over (as a platform view is attached and laid out).
namespace Microsoft.Maui.Controls
{
    public partial class VisualElement
    {
        private static readonly List<VisualElement> PendingLoads = new();
        private bool _loadPending;

        private static void RaisePendingLoads()
        {
            var loads = PendingLoads.ToList();
            PendingLoads.Clear();
            foreach (var view in loads.Where(v => v.Parent != null))
            {
                view.IsLoaded = true;
                view.Loaded?.Invoke(view, EventArgs.Empty);
            }
        }
    }
}
