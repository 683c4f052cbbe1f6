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

    // The spans are its children and the label is its parent, so spans bind to the label's BindingContext.
    public class FormattedString : Element
    {
        public FormattedString() => Spans = new ChildList<Span>(this);

        public IList<Span> Spans { get; }

        public override string ToString() => string.Concat(Spans.Select(span => span.Text));
    }

    public partial class Label
    {
        private FormattedString _formattedText;

        public FormattedString FormattedText
        {
            get => _formattedText;
            set
            {
                SwapChild(_formattedText, value);
                _formattedText = value;
            }
        }
    }
}
