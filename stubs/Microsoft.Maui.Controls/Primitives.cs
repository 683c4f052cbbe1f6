// Stand-in for MAUI's value types and small helpers: Thickness, GridLength, LayoutOptions, Easing, the layout/text enums,
// Command, ResourceDictionary, Style / Setter, Brush and ImageSource.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { TailTruncation }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ScrollOrientation { Vertical, Horizontal, Both }
    public enum GridUnitType { Absolute, Star, Auto }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public static Thickness Zero => default;

        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    }

    public readonly struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static GridLength Auto => new(1, GridUnitType.Auto);
        public static GridLength Star => new(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
    }

    public class Easing
    {
        /// <summary>
        /// These easings hold no curve function here; in MAUI an Easing wraps one and maps
        /// animation progress through Ease.
        /// </summary>
        public static readonly Easing Linear = new();
        public static readonly Easing CubicInOut = new();
    }
}

namespace Microsoft.Maui.Controls
{
    public enum LayoutAlignment { Start, Center, End, Fill }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1 }

    public readonly struct LayoutOptions(LayoutAlignment alignment)
    {
        public LayoutAlignment Alignment { get; } = alignment;
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center);
        public static readonly LayoutOptions End = new(LayoutAlignment.End);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill);
    }

    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// A null execute is accepted here and fails only when Execute runs, while MAUI's Command
        /// throws ArgumentNullException in the constructor.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute = null) { _execute = execute; _canExecute = canExecute; }
        public Command(Action execute) : this(_ => execute()) { }
        public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute()) { }

        /// <summary>
        /// Nothing here raises this event and there is no ChangeCanExecute. In MAUI's Command,
        /// ChangeCanExecute raises it so that bound controls ask CanExecute again.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// A parameter that is not a T reaches execute and canExecute as default(T) here. MAUI's
        /// Command&lt;T&gt; skips execute for such a parameter and reports CanExecute as false.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute(o is T t ? t : default)) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(o is T t ? t : default), o => canExecute(o is T t ? t : default)) { }
    }

    // Keyed values; a key not found here is looked up in the merged dictionaries, the last merged first.
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        public int Count => _values.Count;
        public IEnumerable<string> Keys => _values.Keys;

        public object this[string index]
        {
            get => TryGetValue(index, out var value) ? value : throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            set => _values[index] = value;
        }

        public void Add(string key, object value) => _values.Add(key, value);
        public bool Remove(string key) => _values.Remove(key);
        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            if (_values.TryGetValue(key, out value)) return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged.TryGetValue(key, out value)) return true;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Style(Type targetType)
    {
        public Type TargetType { get; } = targetType;
        public IList<Setter> Setters { get; } = new List<Setter>();

        /// <summary>
        /// Setters are written as ordinary values here. They overwrite local values, stay after the
        /// style is replaced, and TargetType is never checked. In MAUI a style ranks below local
        /// values, is taken off when replaced, and must suit the element's type.
        /// </summary>
        internal void Apply(BindableObject target)
        {
            foreach (var setter in Setters) target.SetValue(setter.Property, setter.Value);
        }
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public abstract class Brush
    {
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public class SolidColorBrush(Color color) : Brush
    {
        public SolidColorBrush() : this(null) { }
        public Color Color { get; set; } = color;
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        /// <summary>
        /// Every string becomes a file source here, URLs included; MAUI's conversion gives a
        /// UriImageSource for an absolute URI.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
    }
}
