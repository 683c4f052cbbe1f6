// Stand-in for the leaf controls of Microsoft.Maui.Controls the project names (entry, buttons, pickers, item views, web view, map): values only, but the web view fetches its pages.
using System.Collections;
using System.Net;
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsPassword { get; set; }
    }

    public class Button : View
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        /// <summary>
        /// Text is a plain property here, not bindable as MAUI's Button.Text is. SetBinding cannot
        /// target it, and setting it raises no PropertyChanged.
        /// </summary>
        public string Text { get; set; }
        public double FontSize { get; set; }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton));
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Thickness Padding { get; set; }
        public int CornerRadius { get; set; }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), null, BindingMode.TwoWay,
            defaultValueCreator: _ => DateTime.Today);

        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePicker), null, BindingMode.TwoWay);

        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
    }

    public class Border : View { }

    public class RadioButton : View { }

    public class ItemsView : View
    {
        /// <summary>
        /// ItemsSource is a plain property here, unlike MAUI's bindable one. It cannot be a binding
        /// target and raises no change notification.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public double VerticalOffset { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class SelectableItemsView : ItemsView
    {
        /// <summary>
        /// SelectedItem is also a plain property, while in MAUI it is a bindable property.
        /// </summary>
        public object SelectedItem { get; set; }
    }

    public class CollectionView : SelectableItemsView { }

    public class CarouselView : ItemsView
    {
        /// <summary>
        /// Position is a plain property as well, whereas MAUI makes it bindable.
        /// </summary>
        public int Position { get; set; }
        public IndicatorView IndicatorView { get; set; }
    }

    public class PositionChangedEventArgs : EventArgs { }

    public class IndicatorView : View { }

    public abstract class WebViewSource { }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public enum WebNavigationEvent { Back, NewPage, Refresh }

    public class WebNavigationEventArgs(string url) : EventArgs
    {
        public string Url { get; } = url;
    }

    public class WebNavigatingEventArgs(string url) : WebNavigationEventArgs(url)
    {
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs(string url) : WebNavigationEventArgs(url) { }

    // Setting Source (or following a link) raises Navigating, which may cancel; otherwise the page is fetched over HTTP with the view's
    // cookie container (redirects followed), its title shown as one line, and Navigated raised with the final URL.
    // No rendering, no scripts.
    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView),
            propertyChanged: (b, _, n) => ((WebView)b).Load((WebViewSource)n, WebNavigationEvent.NewPage));
        public static readonly BindableProperty CookiesProperty = BindableProperty.Create(nameof(Cookies), typeof(CookieContainer), typeof(WebView),
            defaultValueCreator: _ => new CookieContainer());

        private readonly List<WebViewSource> _history = new();

        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public CookieContainer Cookies { get => (CookieContainer)GetValue(CookiesProperty); set => SetValue(CookiesProperty, value); }
        public bool CanGoBack => _history.Count > 1;

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        public void Reload() => Load(Source, WebNavigationEvent.Refresh);

        public void GoBack()
        {
            if (!CanGoBack) return;
            _history.RemoveAt(_history.Count - 1);
            Load(_history[^1], WebNavigationEvent.Back);
        }

        public void Eval(string script) => EvaluateJavaScriptAsync(script);

        // No script engine: the script is shown as one line, and nothing runs.
        public Task<string> EvaluateJavaScriptAsync(string script)
        {
            StandIn.Phone.Show($"Web view script: {script}");
            return Task.FromResult<string>(null);
        }

        // The person taps a link in the page shown.
        public void FollowLink(string url) => Load(new UrlWebViewSource { Url = url }, WebNavigationEvent.NewPage);

        private void Load(WebViewSource source, WebNavigationEvent navigationEvent)
        {
            if (source is not UrlWebViewSource { Url: { } url }) return;
            var navigating = new WebNavigatingEventArgs(url);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel) return;
            if (navigationEvent == WebNavigationEvent.NewPage) _history.Add(source);
            _ = FetchAsync(url);
        }

        private async Task FetchAsync(string url)
        {
            try
            {
                using var client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies ?? new CookieContainer() });
                using var response = await client.GetAsync(url);
                url = response.RequestMessage?.RequestUri?.ToString() ?? url;
                var title = System.Text.RegularExpressions.Regex.Match(await response.Content.ReadAsStringAsync(), "<title>(.*?)</title>").Groups[1].Value;
                StandIn.Phone.Show($"Web page: {WebUtility.HtmlDecode(title)} ({(int)response.StatusCode}) {url}");
            }
            catch (Exception e)
            {
                StandIn.Phone.Show($"Web page not loaded: {url} ({e.Message})");
            }
            Navigated?.Invoke(this, new WebNavigatedEventArgs(url));
        }
    }

    public static class VisualStateManager
    {
        // No visual state groups are realised from the XAML, so no state can be entered.
        public static bool GoToState(VisualElement visualElement, string name) => false;
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public class Map : View { }
}
