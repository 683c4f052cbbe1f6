// Stand-in for Microsoft.Maui.Controls' simple views (BoxView, Label, Image, the Ellipse shape) and gesture recognizers.
// A recognizer's event is raised by the caller as a touch would: TapGestureRecognizer.SendTapped, PanGestureRecognizer.SendPan.
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public partial class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = Prop<Color>(nameof(Color));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public partial class Label : View
    {
        public static readonly BindableProperty TextProperty = Prop<string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Prop<Color>(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = Prop<double>(nameof(FontSize));
        public static readonly BindableProperty FontAttributesProperty = Prop<FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty MaxLinesProperty = Prop<int>(nameof(MaxLines), -1);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Prop<TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = Prop<TextAlignment>(nameof(VerticalTextAlignment));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
    }

    public partial class Image : View
    {
        public static readonly BindableProperty SourceProperty = Prop<ImageSource>(nameof(Source));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public interface IGestureRecognizer { }

    public partial class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed partial class TapGestureRecognizer : GestureRecognizer
    {
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public int NumberOfTapsRequired { get; set; } = 1;

        public event EventHandler<TappedEventArgs> Tapped;

        // Touch: the view this recognizer is on is tapped.
        public void SendTapped()
        {
            // One call is one whole gesture whatever NumberOfTapsRequired says, and Tapped is
            // raised before the command runs. MAUI's recognizer waits for the set number of taps
            // and runs the command before raising Tapped.
            Tapped?.Invoke(Parent, new TappedEventArgs(CommandParameter));
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class TappedEventArgs(object parameter) : EventArgs
    {
        public object Parameter { get; } = parameter;
    }

    public enum GestureStatus { Started, Running, Completed, Canceled }

    public sealed partial class PanGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;

        // Touch: one step of a pan on the view this recognizer is on (totalX / totalY as the platform reports them).
        public void SendPan(GestureStatus status, double totalX = 0, double totalY = 0) =>
            PanUpdated?.Invoke(Parent, new PanUpdatedEventArgs(status, totalX, totalY));
    }

    public class PanUpdatedEventArgs(GestureStatus type, double totalx, double totaly) : EventArgs
    {
        public GestureStatus StatusType { get; } = type;
        public double TotalX { get; } = totalx;
        public double TotalY { get; } = totaly;
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract partial class Shape : View
    {
        public static readonly BindableProperty FillProperty = Prop<Brush>(nameof(Fill));
        public static readonly BindableProperty StrokeProperty = Prop<Brush>(nameof(Stroke));

        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    }

    public sealed partial class Ellipse : Shape { }
}
