// Stand-in for Microsoft.Maui.Controls' Application, Page, INavigation and NavigationPage: main page, modal and page stacks, lifecycle and the page shown.
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace Microsoft.Maui.Controls
{
    public partial class Application : IApplication
    {
        private Page _mainPage;
        private readonly List<Page> _modalStack = new();
        private List<Page> _shown = new();
        private bool _windowOpen;

        public Application() => Current = this;

        public static Application Current { get; set; }

        public ResourceDictionary Resources { get; set; } = new();

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                lock (_modalStack)
                {
                    if (_mainPage == value) return;
                    foreach (var page in _modalStack.Append(_mainPage).OfType<Page>()) page.Parent = null;
                    _modalStack.Clear();
                    _mainPage = value;
                    if (value != null) value.Parent = this;
                }
                UpdateShownPages();
            }
        }

        internal IReadOnlyList<Page> ModalStack
        {
            get { lock (_modalStack) return _modalStack.ToList(); }
        }

        // Host: the app's window is created; OnStart runs, then the pages start being shown.
        public void SendStart()
        {
            OnStart();
            _windowOpen = true;
            UpdateShownPages();
        }

        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();

        // Host: the person presses the phone's back button.
        public bool SendBackButtonPressed()
        {
            if (ModalStack.LastOrDefault() is not { } modal) return _mainPage?.SendBackButtonPressed() ?? false;
            if (!modal.SendBackButtonPressed()) PopModal();
            return true;
        }

        protected virtual void OnStart() { }

        protected virtual void OnSleep() { }

        protected virtual void OnResume() { }

        internal void PushModal(Page page)
        {
            lock (_modalStack) _modalStack.Add(page);
            page.Parent = this;
            UpdateShownPages();
        }

        internal Page PopModal()
        {
            Page page;
            lock (_modalStack)
            {
                if (_modalStack.Count == 0) return null;
                page = _modalStack[^1];
                _modalStack.RemoveAt(_modalStack.Count - 1);
            }
            page.Parent = null;
            UpdateShownPages();
            return page;
        }

        // The pages shown run from the top modal page (or the main page) down through NavigationPage / Shell to the current page;
        // the pages that leave it disappear, the page now on top is printed, and the pages that join it appear.
        internal void UpdateShownPages()
        {
            var chain = new List<Page>();
            List<Page> old;
            lock (_modalStack)
            {
                if (_windowOpen)
                    for (var page = _modalStack.Count > 0 ? _modalStack[^1] : _mainPage; page != null && !chain.Contains(page); page = page.ShownChild)
                        chain.Add(page);
                old = _shown;
                _shown = chain;
            }
            if (old.LastOrDefault() is { } previous && previous != chain.LastOrDefault()) previous.SendNavigatingFrom();
            for (var i = old.Count - 1; i >= 0; i--)
                if (!chain.Contains(old[i])) old[i].SendDisappearing();
            // Instead of drawing the page that is now on top, this stub passes its type name to
            // StandIn.Phone.Show.
            if (chain.LastOrDefault() is { } current && current != old.LastOrDefault() && _shown == chain)
                StandIn.Phone.Show($"Page: {current.GetType().Name}");
            foreach (var page in chain)
                if (!old.Contains(page) && _shown.Contains(page)) page.SendAppearing();
        }
    }

    public sealed class NavigatingFromEventArgs : EventArgs { }

    public partial class Page
    {
        public string Title { get; set; }

        protected virtual void OnAppearing() { }

        protected virtual void OnDisappearing() { }

        protected virtual bool OnBackButtonPressed() => false;

        protected virtual void OnNavigatingFrom(NavigatingFromEventArgs args) { }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public void SendAppearing() => OnAppearing();

        public void SendDisappearing() => OnDisappearing();

        internal void SendNavigatingFrom() => OnNavigatingFrom(new NavigatingFromEventArgs());

        internal virtual Page ShownChild => null;

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T>(this);

        private sealed class PlatformElementConfiguration<T>(Page element) : IPlatformElementConfiguration<T, Page> where T : IConfigPlatform
        {
            public Page Element { get; } = element;
        }
    }

    public partial class ContentPage
    {
        private View _content;

        public View Content
        {
            get => _content;
            set
            {
                var old = _content;
                _content = value;
                SwapChild(old, value);
            }
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
    }

    public partial class NavigableElement
    {
        private INavigation _navigation;

        public INavigation Navigation => _navigation ??= new ElementNavigation(this);
    }

    // A stack of pages over a root: a NavigationPage's pages, or a Shell section's content page and the route pages pushed on it.
    internal sealed class PageStack(Element owner, Func<Page> root)
    {
        private readonly List<Page> _pushed = new();

        public IReadOnlyList<Page> Pages => root() is { } r ? _pushed.Prepend(r).ToList() : _pushed;

        public Page Top => _pushed.Count > 0 ? _pushed[^1] : root();

        public void Push(Page page)
        {
            _pushed.Add(page);
            page.Parent = owner;
        }

        public Page Pop()
        {
            if (_pushed.Count == 0) return null;
            var page = _pushed[^1];
            _pushed.RemoveAt(_pushed.Count - 1);
            page.Parent = null;
            return page;
        }

        public void Clear()
        {
            _pushed.ForEach(p => p.Parent = null);
            _pushed.Clear();
        }
    }

    internal sealed class ElementNavigation(Element owner) : INavigation
    {
        private PageStack Stack
        {
            get
            {
                for (var e = owner; e != null; e = e.Parent)
                    switch (e)
                    {
                        case NavigationPage n: return n.Stack;
                        case ShellSection s: return s.Stack;
                        case Shell shell: return shell.CurrentItem?.CurrentItem?.Stack;
                    }
                return null;
            }
        }

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? [];

        public Task PushAsync(Page page)
        {
            if (Stack is not { } stack) return Task.FromException(new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage."));
            stack.Push(page);
            Application.Current?.UpdateShownPages();
            // The push takes effect, with its appearing and disappearing calls, before this
            // returns, and no animation runs. MAUI animates the push by default.
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            var page = Stack?.Pop();
            Application.Current?.UpdateShownPages();
            return Task.FromResult(page);
        }

        public Task PushModalAsync(Page page)
        {
            Application.Current.PushModal(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => Task.FromResult(Application.Current?.PopModal());

        /// <summary>
        /// The animated argument is ignored here, unlike MAUI, which animates the modal page out
        /// when it is true.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated) => PopModalAsync();
    }

    public partial class NavigationPage : Page
    {
        private readonly Page _root;

        public NavigationPage() => Stack = new PageStack(this, () => _root);

        public NavigationPage(Page root) : this()
        {
            _root = root;
            root.Parent = this;
        }

        internal PageStack Stack { get; }

        public Page CurrentPage => Stack.Top;

        internal override Page ShownChild => CurrentPage;

        // The back button's text on pages pushed after this one: nothing here draws a navigation bar.
        public static void SetBackButtonTitle(BindableObject page, string value) { }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (Stack.Pop() == null) return false;
            Application.Current?.UpdateShownPages();
            return true;
        }
    }

    public interface IConfigPlatform { }

    public interface IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        // Keeps an iOS page out of the notch area: no layout effect off iOS.
        public static IPlatformElementConfiguration<iOS, Controls.Page> SetUseSafeArea(this IPlatformElementConfiguration<iOS, Controls.Page> config, bool value) => config;
    }
}
