// Stand-in for Microsoft.Maui.Controls.Shell, Routing and DataTemplate: routes, GoToAsync with query parameters, pages made from the DI container.
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui
{
    public enum FlyoutBehavior { Disabled, Flyout, Locked }
}

namespace Microsoft.Maui.Controls
{
    public partial class Shell : Page
    {
        /// <summary>
        /// Opening or closing the flyout also sends a text to StandIn.Phone.Show here, which MAUI's
        /// Shell does not do.
        /// </summary>
        public static readonly BindableProperty FlyoutIsPresentedProperty = BindableProperty.Create(nameof(FlyoutIsPresented), typeof(bool), typeof(Shell), false,
            BindingMode.TwoWay, propertyChanged: (_, _, value) => StandIn.Phone.Show((bool)value ? "Flyout menu: open" : "Flyout menu: closed"));

        private ShellItem _currentItem;

        public Shell() => Items = new ChildList<ShellItem>(this);

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items { get; }

        public ShellItem CurrentItem
        {
            get => _currentItem ?? Items.FirstOrDefault();
            set
            {
                if (CurrentItem == value) return;
                _currentItem = value;
                Application.Current?.UpdateShownPages();
            }
        }

        public Page CurrentPage => CurrentItem?.CurrentItem?.Stack.Top;

        public FlyoutBehavior FlyoutBehavior { get; set; } = FlyoutBehavior.Flyout;

        public bool FlyoutIsPresented { get => (bool)GetValue(FlyoutIsPresentedProperty); set => SetValue(FlyoutIsPresentedProperty, value); }

        internal override Page ShownChild => CurrentPage;

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, null);

        /// <summary>
        /// Navigation is finished before this returns and raises no Navigating or Navigated events.
        /// An exception comes back as a faulted task instead of being thrown. MAUI's GoToAsync runs
        /// asynchronously, can animate, and raises those events.
        /// </summary>
        public Task GoToAsync(ShellNavigationState state, IDictionary<string, object> parameters)
        {
            try
            {
                Navigate(state.Text, parameters);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        private void Navigate(string location, IDictionary<string, object> parameters)
        {
            var queryStart = location.IndexOf('?');
            var query = new Dictionary<string, object>();
            if (queryStart >= 0)
                foreach (var pair in location[(queryStart + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split('=', 2);
                    query[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts.Length > 1 ? parts[1] : "");
                }
            foreach (var (key, value) in parameters ?? new Dictionary<string, object>()) query[key] = value;
            var path = queryStart >= 0 ? location[..queryStart] : location;
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);

            if (path.StartsWith("//"))
                segments = segments[SelectShellElement(segments, location)..];
            foreach (var segment in segments)
            {
                if (segment == "..") CurrentItem?.CurrentItem?.Stack.Pop();
                else if (Routing.GetRouteType(segment) is { } type) CurrentItem.CurrentItem.Stack.Push((Page)Routing.CreateFromServices(type));
                else SelectShellElement([segment], location);
            }
            if (query.Count > 0 && CurrentPage is { } page) Routing.ApplyQuery(page, query);
            Application.Current?.UpdateShownPages();
        }

        // Makes the item / section / content whose routes best match the first segments current; returns how many segments they used.
        private int SelectShellElement(string[] segments, string location)
        {
            // Elements without a Route are left out of matching here, whereas MAUI gives such
            // elements implicit routes.
            var best = (Used: 0, Item: (ShellItem)null, Section: (ShellSection)null, Content: (ShellContent)null);
            foreach (var item in Items)
            foreach (var section in item.Items)
            foreach (var content in section.Items)
            {
                var routes = new BaseShellItem[] { item, section, content }.Where(e => e.HasRoute).Select(e => e.Route).ToArray();
                var used = segments.Take(routes.Length).SequenceEqual(routes) ? routes.Length
                    : routes.Take(segments.Length).SequenceEqual(segments) ? segments.Length : 0;
                if (used > best.Used) best = (used, item, section, content);
            }
            if (best.Item == null) throw new ArgumentException($"unable to figure out route for: {location}", nameof(location));
            best.Section.CurrentItem = best.Content;
            best.Item.CurrentItem = best.Section;
            _currentItem = best.Item;
            best.Section.Stack.Clear();
            return best.Used;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (CurrentItem?.CurrentItem?.Stack.Pop() == null) return false;
            Application.Current?.UpdateShownPages();
            return true;
        }
    }

    public sealed class ShellNavigationState
    {
        public ShellNavigationState(string location) => Text = location ?? "";

        internal string Text { get; }

        public static implicit operator ShellNavigationState(string location) => new(location);
    }

    public class BaseShellItem : NavigableElement
    {
        public string Route { get; set; }

        internal bool HasRoute => !string.IsNullOrEmpty(Route);

        public string Title { get; set; }
    }

    public class ShellItem : BaseShellItem
    {
        private ShellSection _currentItem;

        public ShellItem() => Items = new ChildList<ShellSection>(this);

        public IList<ShellSection> Items { get; }

        public ShellSection CurrentItem
        {
            get => _currentItem ?? Items.FirstOrDefault();
            set => _currentItem = value;
        }
    }

    public class FlyoutItem : ShellItem { }

    public class ShellSection : BaseShellItem
    {
        private ShellContent _currentItem;

        public ShellSection()
        {
            Items = new ChildList<ShellContent>(this);
            Stack = new PageStack(this, () => CurrentItem?.Page);
        }

        public IList<ShellContent> Items { get; }

        public ShellContent CurrentItem
        {
            get => _currentItem ?? Items.FirstOrDefault();
            set => _currentItem = value;
        }

        internal PageStack Stack { get; }
    }

    public class Tab : ShellSection { }

    public class ShellContent : BaseShellItem
    {
        private Page _page;

        public DataTemplate ContentTemplate { get; set; }

        // The page is made once, when first shown: from the DI container when the template names a type, as the app's pages take services.
        internal Page Page
        {
            get
            {
                if (_page != null) return _page;
                _page = (ContentTemplate?.Type is { } type ? Routing.CreateFromServices(type) : ContentTemplate?.CreateContent()) as Page;
                if (_page != null) _page.Parent = this;
                return _page;
            }
        }
    }

    public static class Routing
    {
        private static readonly Dictionary<string, Type> Routes = new();

        /// <summary>
        /// Any route is stored as given, and a second registration replaces the first; MAUI's
        /// RegisterRoute throws for an empty or blank route.
        /// </summary>
        public static void RegisterRoute(string route, Type type)
        {
            lock (Routes) Routes[route] = type;
        }

        internal static Type GetRouteType(string route)
        {
            lock (Routes) return Routes.GetValueOrDefault(route);
        }

        internal static object CreateFromServices(Type type) =>
            IPlatformApplication.Current?.Services is { } services
                ? ActivatorUtilities.GetServiceOrCreateInstance(services, type)
                : Activator.CreateInstance(type);

        // Query parameters go to the page and to its BindingContext: IQueryAttributable, then [QueryProperty] properties.
        internal static void ApplyQuery(Page page, IDictionary<string, object> query)
        {
            foreach (var target in new[] { page, page.BindingContext }.Where(t => t != null).Distinct())
            {
                (target as IQueryAttributable)?.ApplyQueryAttributes(query);
                foreach (var attribute in target.GetType().GetCustomAttributes<QueryPropertyAttribute>(true))
                {
                    if (!query.TryGetValue(attribute.QueryId, out var value) || target.GetType().GetProperty(attribute.Name) is not { CanWrite: true } property) continue;
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(target, value is string text && type != typeof(string) && type != typeof(object)
                        ? Convert.ChangeType(text, type, CultureInfo.InvariantCulture) : value);
                }
            }
        }
    }

    public interface IQueryAttributable
    {
        void ApplyQueryAttributes(IDictionary<string, object> query);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class QueryPropertyAttribute(string name, string queryId) : Attribute
    {
        public string Name { get; } = name;
        public string QueryId { get; } = queryId;
    }

    public class DataTemplate
    {
        private readonly Func<object> _loadTemplate;

        public DataTemplate() { }

        public DataTemplate(Type type) => Type = type;

        public DataTemplate(Func<object> loadTemplate) => _loadTemplate = loadTemplate;

        internal Type Type { get; }

        public object CreateContent() => _loadTemplate != null ? _loadTemplate() : Type != null ? Activator.CreateInstance(Type) : null;
    }
}
