// Stand-in for Microsoft.Maui.Controls' layouts: Layout (its own IList<IView> of children), Grid, the stack layouts,
// AbsoluteLayout, ContentView / Frame and ScrollView, measured by requested sizes only (no text measuring, no drawing).
using System.Collections;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Layouts
{
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = 15,
    }
}

namespace Microsoft.Maui.Controls
{
    public abstract partial class Layout : IList<IView>
    {
        public static readonly BindableProperty PaddingProperty = Prop<Thickness>(nameof(Padding), null, true);
        private readonly ChildList<IView> _children;

        protected Layout() => _children = new ChildList<IView>(this, InvalidateLayout);

        public IList<IView> Children => this;
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get; set; }
        public int Count => _children.Count;
        public bool IsReadOnly => false;
        public IView this[int index] { get => _children[index]; set => _children[index] = value; }

        public void Add(IView child) => _children.Add(child);
        public void Insert(int index, IView child) => _children.Insert(index, child);
        public bool Remove(IView child) => _children.Remove(child);
        public void RemoveAt(int index) => _children.RemoveAt(index);
        public void Clear() => _children.Clear();
        public bool Contains(IView child) => _children.Contains(child);
        public int IndexOf(IView child) => _children.IndexOf(child);
        public void CopyTo(IView[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);
        public IEnumerator<IView> GetEnumerator() => _children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Only children that are VisualElements are measured and arranged here, and any other
        /// IView child is skipped, whereas MAUI's layouts lay out every child view that isn't
        /// collapsed.
        /// </summary>
        internal IEnumerable<VisualElement> Visible => _children.ToArray().OfType<VisualElement>().Where(v => v.IsVisible);
    }

    public sealed class RowDefinition
    {
        public RowDefinition() { }
        public RowDefinition(GridLength height) => Height = height;
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public sealed class ColumnDefinition
    {
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) => Width = width;
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinitionCollection : List<RowDefinition>
    {
        public RowDefinitionCollection() { }
        public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions) { }
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
    {
        public ColumnDefinitionCollection() { }
        public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions) { }
    }

    // Absolute tracks keep their size, Auto tracks take their largest single-span child, Star tracks share what is left
    // (and act as Auto where the space is unbounded, e.g. inside a ScrollView).
    public partial class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = Cell("Row", 0);
        public static readonly BindableProperty ColumnProperty = Cell("Column", 0);
        public static readonly BindableProperty RowSpanProperty = Cell("RowSpan", 1);
        public static readonly BindableProperty ColumnSpanProperty = Cell("ColumnSpan", 1);
        public static readonly BindableProperty RowSpacingProperty = Prop<double>(nameof(RowSpacing), null, true);
        public static readonly BindableProperty ColumnSpacingProperty = Prop<double>(nameof(ColumnSpacing), null, true);
        private RowDefinitionCollection _rows = new();
        private ColumnDefinitionCollection _columns = new();

        private static BindableProperty Cell(string name, int defaultValue) =>
            BindableProperty.CreateAttached(name, typeof(int), typeof(Grid), defaultValue, propertyChanged: (b, _, _) => (b as VisualElement)?.Remeasure());

        public RowDefinitionCollection RowDefinitions { get => _rows; set { _rows = value ?? new(); InvalidateLayout(); } }
        public ColumnDefinitionCollection ColumnDefinitions { get => _columns; set { _columns = value ?? new(); InvalidateLayout(); } }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var (columns, rows) = Tracks(widthConstraint - p.HorizontalThickness, heightConstraint - p.VerticalThickness);
            return new Size(Offset(columns, columns.Length, ColumnSpacing) - ColumnSpacing + p.HorizontalThickness,
                Offset(rows, rows.Length, RowSpacing) - RowSpacing + p.VerticalThickness);
        }

        internal override void ArrangeContent(Size size)
        {
            var inner = Inner(size, Padding);
            var (columns, rows) = Tracks(inner.Width, inner.Height);
            foreach (var child in Visible)
            {
                var (c, cs) = Span(child, ColumnProperty, ColumnSpanProperty, columns.Length);
                var (r, rs) = Span(child, RowProperty, RowSpanProperty, rows.Length);
                double x = Offset(columns, c, ColumnSpacing), y = Offset(rows, r, RowSpacing);
                Arrange(child, new Rect(inner.X + x, inner.Y + y,
                    Offset(columns, c + cs, ColumnSpacing) - x - ColumnSpacing, Offset(rows, r + rs, RowSpacing) - y - RowSpacing));
            }
        }

        private static double Offset(double[] sizes, int index, double spacing) => sizes.Take(index).Sum() + spacing * index;

        private static (int, int) Span(BindableObject child, BindableProperty index, BindableProperty span, int count)
        {
            var i = Math.Clamp((int)child.GetValue(index), 0, count - 1);
            return (i, Math.Clamp((int)child.GetValue(span), 1, count - i));
        }

        private (double[], double[]) Tracks(double width, double height)
        {
            var columns = _columns.Select(d => d.Width).DefaultIfEmpty(GridLength.Star).ToArray();
            var rows = _rows.Select(d => d.Height).DefaultIfEmpty(GridLength.Star).ToArray();
            var cells = Visible.Select(v =>
            {
                var (c, cs) = Span(v, ColumnProperty, ColumnSpanProperty, columns.Length);
                var (r, rs) = Span(v, RowProperty, RowSpanProperty, rows.Length);
                var size = v.Desired(columns[c].IsAuto ? double.PositiveInfinity : width, rows[r].IsAuto ? double.PositiveInfinity : height);
                return (c, cs, r, rs, size);
            }).ToList();
            return (Sizes(columns, width, ColumnSpacing, cells.Select(x => (x.c, x.cs, x.size.Width))),
                Sizes(rows, height, RowSpacing, cells.Select(x => (x.r, x.rs, x.size.Height))));
        }

        private static double[] Sizes(GridLength[] tracks, double space, double spacing, IEnumerable<(int Index, int Span, double Size)> cells)
        {
            var bounded = !double.IsInfinity(space);
            // A child spanning more than one track adds nothing to Auto sizes here. For example, a
            // 200-wide child with ColumnSpan 2 over two Auto columns leaves both at 0. MAUI's grid
            // also grows Auto tracks so that spanning children fit.
            var sizes = tracks.Select((t, i) => t.IsAbsolute ? t.Value
                : t.IsAuto || !bounded ? cells.Where(c => c.Index == i && c.Span == 1).Select(c => c.Size).DefaultIfEmpty(0).Max() : 0).ToArray();
            if (!bounded) return sizes;
            var rest = Math.Max(0, space - sizes.Sum() - spacing * (tracks.Length - 1));
            var stars = tracks.Where(t => t.IsStar).Sum(t => t.Value);
            for (var i = 0; i < tracks.Length; i++)
                if (tracks[i].IsStar) sizes[i] = rest * tracks[i].Value / stars;
            return sizes;
        }
    }

    // Children follow one another by their requested sizes and fill the layout across.
    public abstract partial class StackBase : Layout
    {
        public static readonly BindableProperty SpacingProperty = Prop<double>(nameof(Spacing), null, true);

        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        internal virtual bool Horizontal => false;

        private Size Want(VisualElement child, double width, double height) =>
            Horizontal ? child.Desired(double.PositiveInfinity, height) : child.Desired(width, double.PositiveInfinity);

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var sizes = Visible.Select(v => Want(v, widthConstraint - p.HorizontalThickness, heightConstraint - p.VerticalThickness)).ToList();
            var along = sizes.Sum(s => Horizontal ? s.Width : s.Height) + Spacing * Math.Max(0, sizes.Count - 1);
            var across = sizes.Select(s => Horizontal ? s.Height : s.Width).DefaultIfEmpty(0).Max();
            return Horizontal ? new Size(along + p.HorizontalThickness, across + p.VerticalThickness) : new Size(across + p.HorizontalThickness, along + p.VerticalThickness);
        }

        internal override void ArrangeContent(Size size)
        {
            var inner = Inner(size, Padding);
            var at = Horizontal ? inner.X : inner.Y;
            foreach (var child in Visible)
            {
                var want = Want(child, inner.Width, inner.Height);
                Arrange(child, Horizontal ? new Rect(at, inner.Y, want.Width, inner.Height) : new Rect(inner.X, at, inner.Width, want.Height));
                at += (Horizontal ? want.Width : want.Height) + Spacing;
            }
        }
    }

    public partial class StackLayout : StackBase
    {
        public static readonly BindableProperty OrientationProperty = Prop<StackOrientation>(nameof(Orientation), null, true);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        internal override bool Horizontal => Orientation == StackOrientation.Horizontal;
    }

    public partial class VerticalStackLayout : StackBase { }

    public partial class HorizontalStackLayout : StackBase
    {
        internal override bool Horizontal => true;
    }

    // Children sit at their LayoutBounds; proportional flags take the value as a share of the layout's own size.
    public partial class AbsoluteLayout : Layout
    {
        public const double AutoSize = -1;

        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout),
            new Rect(0, 0, AutoSize, AutoSize), propertyChanged: (b, _, _) => (b as VisualElement)?.Remeasure());
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout),
            AbsoluteLayoutFlags.None, propertyChanged: (b, _, _) => (b as VisualElement)?.Remeasure());

        public static Rect GetLayoutBounds(BindableObject bindable) => (Rect)bindable.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var slots = Visible.Select(v => Slot(v, 0, 0)).ToList();
            return new Size(slots.Select(r => r.Right).DefaultIfEmpty(0).Max() + Padding.HorizontalThickness,
                slots.Select(r => r.Bottom).DefaultIfEmpty(0).Max() + Padding.VerticalThickness);
        }

        internal override void ArrangeContent(Size size)
        {
            var inner = Inner(size, Padding);
            foreach (var child in Visible) child.Layout(Slot(child, inner.Width, inner.Height).Offset(inner.X, inner.Y));
        }

        private static Rect Slot(VisualElement child, double width, double height)
        {
            var b = GetLayoutBounds(child);
            var flags = GetLayoutFlags(child);
            double w = flags.HasFlag(AbsoluteLayoutFlags.WidthProportional) ? b.Width * width : b.Width;
            double h = flags.HasFlag(AbsoluteLayoutFlags.HeightProportional) ? b.Height * height : b.Height;
            if (w < 0 || h < 0)
            {
                var desired = child.Desired(double.PositiveInfinity, double.PositiveInfinity);
                if (w < 0) w = desired.Width;
                if (h < 0) h = desired.Height;
            }
            return new Rect(flags.HasFlag(AbsoluteLayoutFlags.XProportional) ? b.X * (width - w) : b.X,
                flags.HasFlag(AbsoluteLayoutFlags.YProportional) ? b.Y * (height - h) : b.Y, w, h);
        }
    }

    public partial class ContentView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
            propertyChanged: (b, o, n) => ((VisualElement)b).SwapChild((Element)o, (Element)n));
        public static readonly BindableProperty PaddingProperty = Prop<Thickness>(nameof(Padding), null, true);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get; set; }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var content = Content?.Desired(widthConstraint - p.HorizontalThickness, heightConstraint - p.VerticalThickness) ?? Size.Zero;
            return new Size(content.Width + p.HorizontalThickness, content.Height + p.VerticalThickness);
        }

        internal override void ArrangeContent(Size size) => Arrange(Content, Inner(size, Padding));
    }

    public partial class Frame : ContentView
    {
        public Color BorderColor { get; set; }
        public float CornerRadius { get; set; } = -1;
        /// <summary>
        /// HasShadow starts false in this stub, unlike MAUI's Frame, where it defaults to true.
        /// </summary>
        public bool HasShadow { get; set; }
    }

    // The content is laid out at its full size along the scroll direction; ScrollX / ScrollY say how far it is scrolled.
    public partial class ScrollView : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView),
            propertyChanged: (b, o, n) => ((VisualElement)b).SwapChild((Element)o, (Element)n));
        public static readonly BindableProperty OrientationProperty = Prop<ScrollOrientation>(nameof(Orientation), null, true);
        public static readonly BindableProperty ScrollXProperty = Prop<double>(nameof(ScrollX));
        public static readonly BindableProperty ScrollYProperty = Prop<double>(nameof(ScrollY));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ScrollX { get => (double)GetValue(ScrollXProperty); private set => SetValue(ScrollXProperty, value); }
        public double ScrollY { get => (double)GetValue(ScrollYProperty); private set => SetValue(ScrollYProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public Size ContentSize { get; private set; }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        private bool AlongX => Orientation is ScrollOrientation.Horizontal or ScrollOrientation.Both;
        private bool AlongY => Orientation is ScrollOrientation.Vertical or ScrollOrientation.Both;

        /// <summary>
        /// The animated argument is ignored here: the position changes and Scrolled fires before
        /// the task returns. MAUI animates the scroll when animated is true.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            SendScrolled(x, y);
            return Task.CompletedTask;
        }

        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            double x = 0, y = 0;
            for (var e = element; e != null && e != this; e = e.Parent)
                if (e is VisualElement v) { x += v.X; y += v.Y; }
            var target = element as VisualElement;
            return ScrollToAsync(AlongX ? Target(x, target?.Width ?? 0, Width, ScrollX, position) : ScrollX,
                AlongY ? Target(y, target?.Height ?? 0, Height, ScrollY, position) : ScrollY, animated);
        }

        // As a finger would: scrolls to (x, y), kept within the content once laid out, and raises Scrolled if it moved.
        public void SendScrolled(double x, double y)
        {
            x = Clamp(x, ContentSize.Width - Width);
            y = Clamp(y, ContentSize.Height - Height);
            if (x == ScrollX && y == ScrollY) return;
            ScrollX = x;
            ScrollY = y;
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
        }

        private double Clamp(double value, double max) => Math.Max(0, Width < 0 ? value : Math.Min(value, max));

        private static double Target(double at, double size, double viewport, double current, ScrollToPosition position)
        {
            size = Math.Max(0, size);
            viewport = Math.Max(0, viewport);
            return position switch
            {
                ScrollToPosition.Start => at,
                ScrollToPosition.Center => at - (viewport - size) / 2,
                ScrollToPosition.End => at + size - viewport,
                _ => at < current ? at : at + size > current + viewport ? at + size - viewport : current,
            };
        }

        private Size Want(double width, double height) =>
            Content?.Desired(AlongX ? double.PositiveInfinity : width, AlongY ? double.PositiveInfinity : height) ?? Size.Zero;

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var want = Want(widthConstraint, heightConstraint);
            return new Size(Math.Min(want.Width, widthConstraint), Math.Min(want.Height, heightConstraint));
        }

        internal override void ArrangeContent(Size size)
        {
            var want = Want(size.Width, size.Height);
            ContentSize = new Size(AlongX ? Math.Max(size.Width, want.Width) : size.Width, AlongY ? Math.Max(size.Height, want.Height) : size.Height);
            Arrange(Content, new Rect(Point.Zero, ContentSize));
        }
    }

    public class ScrolledEventArgs(double scrollX, double scrollY) : EventArgs
    {
        public double ScrollX { get; } = scrollX;
        public double ScrollY { get; } = scrollY;
    }
}
