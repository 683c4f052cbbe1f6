// Stand-in for Microsoft.Maui.Controls' formatted text: Span, FormattedString and Label.FormattedText.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get; set; }
        public Style Style { get; set; }
    }

    public class FormattedString : Element
    {
        public IList<Span> Spans { get; } = new List<Span>();

        public override string ToString() => string.Concat(Spans.Select(span => span.Text));
    }

    public partial class Label
    {
        public FormattedString FormattedText { get; set; }
    }
}
