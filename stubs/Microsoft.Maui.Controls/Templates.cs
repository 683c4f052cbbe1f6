// Stand-in for Microsoft.Maui.Controls' BindableLayout (children made from ItemsSource / ItemTemplate) and DataTrigger (setters while a value matches).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls
{
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout),
            propertyChanged: SourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout),
            propertyChanged: (b, _, _) => Rebuild(b));

        private static readonly ConditionalWeakTable<BindableObject, NotifyCollectionChangedEventHandler> Handlers = new();

        private static void SourceChanged(BindableObject layout, object oldSource, object newSource)
        {
            if (oldSource is INotifyCollectionChanged old && Handlers.TryGetValue(layout, out var handler)) old.CollectionChanged -= handler;
            if (newSource is INotifyCollectionChanged items) items.CollectionChanged += Handlers.GetValue(layout, l => (_, _) => Rebuild(l));
            Rebuild(layout);
        }

        // Every item gets a view from the template (a Label with its text when there is none) with the item as BindingContext.
        private static void Rebuild(BindableObject bindable)
        {
            if (bindable is not Layout layout) return;
            // Every change to the source rebuilds all children from scratch here. MAUI's
            // BindableLayout adds, removes or moves only the children that the collection change
            // names.
            layout.Clear();
            if (layout.GetValue(ItemsSourceProperty) is not IEnumerable items) return;
            var template = (DataTemplate)layout.GetValue(ItemTemplateProperty);
            foreach (var item in items.Cast<object>().ToList())
            {
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                layout.Add(view);
            }
        }
    }

    public abstract class TriggerBase
    {
        internal abstract void Attach(BindableObject element);
    }

    public sealed class DataTrigger(Type targetType) : TriggerBase
    {
        public Type TargetType { get; } = targetType;
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        // The bound value is watched through a bindable property of this trigger on the element; XAML-style values compare as text.
        // Leaving the state puts back the values it replaced, unless something else has set them since.
        internal override void Attach(BindableObject element)
        {
            object[] replaced = null;
            var watched = BindableProperty.Create(nameof(DataTrigger), typeof(object), typeof(DataTrigger), propertyChanged: (b, _, value) =>
            {
                var on = Equals(value, Value) || string.Equals(value?.ToString(), Value?.ToString(), StringComparison.OrdinalIgnoreCase);
                if (on == (replaced != null)) return;
                if (on) replaced = Setters.Select(s => b.GetValue(s.Property)).ToArray();
                for (var i = 0; i < Setters.Count; i++)
                    if (on) b.SetValue(Setters[i].Property, Setters[i].Value);
                    else if (Equals(b.GetValue(Setters[i].Property), Setters[i].Value)) b.SetValue(Setters[i].Property, replaced[i]);
                if (!on) replaced = null;
            });
            element.SetBinding(watched, Binding);
        }
    }

    public partial class VisualElement
    {
        private IList<TriggerBase> _triggers;

        public IList<TriggerBase> Triggers => _triggers ??= new TriggerList(this);

        /// <summary>
        /// Only insertion is handled here, so a removed trigger stays bound and keeps its setters
        /// in effect; MAUI detaches a trigger removed from Triggers.
        /// </summary>
        private sealed class TriggerList(VisualElement owner) : Collection<TriggerBase>
        {
            protected override void InsertItem(int index, TriggerBase item)
            {
                base.InsertItem(index, item);
                item.Attach(owner);
            }
        }
    }
}
