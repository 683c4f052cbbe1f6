// Stand-in for Microsoft.Maui.Controls' VisualElement / View: size, position and look as bindable properties, Loaded when attached (Loading.cs),
// its Behaviors, and a plain layout pass: Layout(Rect) sets X/Y/Width/Height, calls OnSizeAllocated / SizeChanged when the bounds change and
// arranges the children; a change that moves things (requests, margins, children, layout bounds) lays the tree out again.
// Also the animations the project calls, which finish at once.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public partial class NavigableElement
    {
        /// <summary>
        /// Only a Style set directly is applied here and implicit styles in Resources are not
        /// looked up. MAUI applies a keyless style for the element's type from the resources in
        /// scope.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement),
            propertyChanged: (b, _, n) => (n as Style)?.Apply(b));

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    public partial class VisualElement : IAnimatable
    {
        private static readonly object Gate = new();
        private static readonly List<VisualElement> Again = new();
        private static bool _inPass;
        private bool _arranged;
        private ResourceDictionary _resources;
        private IList<Behavior> _behaviors;

        internal static BindableProperty Prop<T>(string name, object defaultValue = null, bool layout = false) =>
            BindableProperty.Create(name, typeof(T), typeof(VisualElement), defaultValue, propertyChanged: layout ? (b, _, _) => ((VisualElement)b).Remeasure() : null);

        public static readonly BindableProperty XProperty = Prop<double>(nameof(X));
        public static readonly BindableProperty YProperty = Prop<double>(nameof(Y));
        public static readonly BindableProperty WidthProperty = Prop<double>(nameof(Width), -1d);
        public static readonly BindableProperty HeightProperty = Prop<double>(nameof(Height), -1d);
        public static readonly BindableProperty WidthRequestProperty = Prop<double>(nameof(WidthRequest), -1d, true);
        public static readonly BindableProperty HeightRequestProperty = Prop<double>(nameof(HeightRequest), -1d, true);
        public static readonly BindableProperty MinimumWidthRequestProperty = Prop<double>(nameof(MinimumWidthRequest), -1d, true);
        public static readonly BindableProperty MinimumHeightRequestProperty = Prop<double>(nameof(MinimumHeightRequest), -1d, true);
        public static readonly BindableProperty IsVisibleProperty = Prop<bool>(nameof(IsVisible), true, true);
        public static readonly BindableProperty IsEnabledProperty = Prop<bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty InputTransparentProperty = Prop<bool>(nameof(InputTransparent));
        /// <summary>
        /// Opacity is stored as given here; MAUI coerces it into the range 0 to 1.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = Prop<double>(nameof(Opacity), 1d);
        public static readonly BindableProperty TranslationXProperty = Prop<double>(nameof(TranslationX));
        public static readonly BindableProperty TranslationYProperty = Prop<double>(nameof(TranslationY));
        public static readonly BindableProperty ScaleProperty = Prop<double>(nameof(Scale), 1d);
        public static readonly BindableProperty RotationProperty = Prop<double>(nameof(Rotation));
        public static readonly BindableProperty BackgroundColorProperty = Prop<Color>(nameof(BackgroundColor));

        public double X { get => (double)GetValue(XProperty); private set => SetValue(XProperty, value); }
        public double Y { get => (double)GetValue(YProperty); private set => SetValue(YProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); private set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); private set => SetValue(HeightProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public ResourceDictionary Resources { get => _resources ??= new(); set => _resources = value; }
        public IList<Behavior> Behaviors => _behaviors ??= new ChildList<Behavior>(this);
        public Rect Bounds => new(X, Y, Width, Height);
        public bool IsLoaded { get; private set; }

        public event EventHandler Loaded;
        public event EventHandler SizeChanged;

        protected virtual void OnSizeAllocated(double width, double height) { }

        void IAnimatable.BatchBegin() { }
        void IAnimatable.BatchCommit() { }

        internal void SetAttached(bool attached)
        {
            _loadPending = attached && Parent is View { _arranged: false };
            IsLoaded = attached && !_loadPending;
            if (IsLoaded) Loaded?.Invoke(this, EventArgs.Empty);
        }

        // One layout pass at a time (timers may call in from other threads); what a pass invalidates is laid out again after it.
        public void Layout(Rect bounds)
        {
            lock (Gate)
            {
                if (_inPass) { Place(bounds); return; }
                _inPass = true;
                try
                {
                    Place(bounds);
                    for (var i = 0; i < 20 && Again.Count > 0; i++)
                    {
                        var roots = Again.Distinct().ToList();
                        Again.Clear();
                        roots.ForEach(r => r.Place(r.Bounds));
                    }
                }
                finally { _inPass = false; Again.Clear(); RaisePendingLoads(); }
            }
        }

        private void Place(Rect bounds)
        {
            _arranged = true;
            var moved = bounds != Bounds;
            X = bounds.X; Y = bounds.Y; Width = bounds.Width; Height = bounds.Height;
            if (moved)
            {
                OnSizeAllocated(bounds.Width, bounds.Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
            ArrangeContent(bounds.Size);
            if (_loadPending) { _loadPending = false; PendingLoads.Add(this); }
        }

        // Lays out again, at its current bounds, the outermost element above (or at) this one that has been laid out.
        internal void InvalidateLayout()
        {
            VisualElement top = null;
            for (Element e = this; e != null; e = e.Parent)
                if (e is VisualElement { _arranged: true } v) top = v;
            if (top == null) return;
            lock (Gate)
            {
                if (_inPass) Again.Add(top);
                else top.Layout(top.Bounds);
            }
        }

        internal void Remeasure() => (Parent as VisualElement)?.InvalidateLayout();

        internal void SwapChild(Element oldChild, Element newChild)
        {
            if (oldChild?.Parent == this) oldChild.Parent = null;
            if (newChild != null) newChild.Parent = this;
            InvalidateLayout();
        }

        // The size this element asks for, margins included (no text is measured: content-less views ask for their requests only).
        internal Size Desired(double widthConstraint, double heightConstraint)
        {
            if (!IsVisible) return Size.Zero;
            var margin = (this as View)?.Margin ?? default;
            double w = WidthRequest, h = HeightRequest;
            if (w < 0 || h < 0)
            {
                var content = MeasureContent(w >= 0 ? w : widthConstraint - margin.HorizontalThickness, h >= 0 ? h : heightConstraint - margin.VerticalThickness);
                if (w < 0) w = content.Width;
                if (h < 0) h = content.Height;
            }
            return new Size(Math.Max(w, MinimumWidthRequest) + margin.HorizontalThickness, Math.Max(h, MinimumHeightRequest) + margin.VerticalThickness);
        }

        internal virtual Size MeasureContent(double widthConstraint, double heightConstraint) => Size.Zero;

        internal virtual void ArrangeContent(Size size) { }

        // Places a child in a slot by its margin and its horizontal / vertical options.
        internal static void Arrange(IView view, Rect slot)
        {
            if (view is not VisualElement child || !child.IsVisible) return;
            var desired = child.Desired(slot.Width, slot.Height);
            var v = child as View;
            var m = v?.Margin ?? default;
            var (x, w) = Align(slot.X, slot.Width, desired.Width, m.Left, m.Right, v?.HorizontalOptions.Alignment ?? LayoutAlignment.Fill, child.WidthRequest >= 0);
            var (y, h) = Align(slot.Y, slot.Height, desired.Height, m.Top, m.Bottom, v?.VerticalOptions.Alignment ?? LayoutAlignment.Fill, child.HeightRequest >= 0);
            child.Layout(new Rect(x, y, w, h));
        }

        internal static Rect Inner(Size size, Thickness p) =>
            new(p.Left, p.Top, Math.Max(0, size.Width - p.HorizontalThickness), Math.Max(0, size.Height - p.VerticalThickness));

        private static (double, double) Align(double start, double space, double desired, double before, double after, LayoutAlignment alignment, bool requested)
        {
            if (alignment == LayoutAlignment.Fill && !requested) return (start + before, Math.Max(0, space - before - after));
            var offset = alignment switch { LayoutAlignment.Start => 0, LayoutAlignment.End => space - desired, _ => (space - desired) / 2 };
            return (start + offset + before, Math.Max(0, desired - before - after));
        }
    }

    public partial class View
    {
        public static readonly BindableProperty MarginProperty = Prop<Thickness>(nameof(Margin), null, true);
        public static readonly BindableProperty HorizontalOptionsProperty = Prop<LayoutOptions>(nameof(HorizontalOptions), LayoutOptions.Fill, true);
        public static readonly BindableProperty VerticalOptionsProperty = Prop<LayoutOptions>(nameof(VerticalOptions), LayoutOptions.Fill, true);

        public View() => GestureRecognizers = new ChildList<IGestureRecognizer>(this);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    // A child list that makes its owner the parent of what is added, or attaches an added behavior to it (and lets a layout know its children changed).
    internal sealed class ChildList<T>(Element owner, Action changed = null) : System.Collections.ObjectModel.Collection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element e) e.Parent = owner;
            (item as Behavior)?.OnAttachedTo(owner);
            changed?.Invoke();
        }

        /// <summary>
        /// A removed behavior gets no detach call here, as Behavior has no OnDetachingFrom; MAUI
        /// calls OnDetachingFrom when a behavior leaves Behaviors.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (this[index] is Element e && e.Parent == owner) e.Parent = null;
            base.RemoveItem(index);
            changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var e in old.OfType<Element>().Where(e => e.Parent == owner)) e.Parent = null;
            changed?.Invoke();
        }
    }

    // Attached to the element whose Behaviors it is added to.
    public abstract class Behavior : BindableObject
    {
        protected internal abstract void OnAttachedTo(BindableObject bindable);
    }

    public interface IAnimatable
    {
        void BatchBegin();
        void BatchCommit();
    }

    // Animations finish at once: the end value is set and the finished callback runs before the call returns.
    public static class AnimationExtensions
    {
        /// <summary>
        /// The repeat callback, rate, length and easing are ignored, so a repeating animation runs
        /// once here. MAUI calls repeat after each run to decide whether to start again.
        /// </summary>
        public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end, uint rate = 16, uint length = 250,
            Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            callback(end);
            finished?.Invoke(end, false);
        }
    }

    public static class ViewExtensions
    {
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            // The rotation is set at once and the task is already complete, with length and easing
            // ignored; MAUI animates over length milliseconds.
            view.Rotation = rotation;
            return Task.FromResult(false);
        }
    }
}
