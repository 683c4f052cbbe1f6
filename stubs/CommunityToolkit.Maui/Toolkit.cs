// Stand-in for CommunityToolkit.Maui: the converters the project's C# and XAML resources use, the EventToCommandBehavior its XAML uses,
// and the namespaces it imports.
using System.Collections;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Converters
{
    public class IsListNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IEnumerable list && list.GetEnumerator().MoveNext();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int i && i != 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? 1 : 0;
    }

    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
    }

    public class BoolToObjectConverter : IValueConverter
    {
        public object TrueObject { get; set; }
        public object FalseObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? TrueObject : FalseObject;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, TrueObject);
    }
}

namespace CommunityToolkit.Maui.Alerts { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Views { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.ApplicationModel { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Extensions { internal static class NamespaceMarker { } }

namespace CommunityToolkit.Maui.Behaviors
{
    // Runs its command with the event's arguments when the view it is attached to raises the named event.
    public class EventToCommandBehavior<TType> : Behavior
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior<TType>));

        public string EventName { get; set; }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        /// <summary>
        /// The toolkit's behavior removes its handler in OnDetachingFrom and can pass a
        /// CommandParameter or converted arguments. This stub keeps the handler for the view's
        /// lifetime and always passes the raw event arguments.
        /// </summary>
        protected override void OnAttachedTo(BindableObject bindable) =>
            bindable.GetType().GetEvent(EventName).AddEventHandler(bindable, new EventHandler<TType>((_, args) =>
            {
                if (Command?.CanExecute(args) == true) Command.Execute(args);
            }));
    }
}
