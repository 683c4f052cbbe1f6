// Stand-in for Microsoft.Maui.Controls' bindable properties and bindings: a value store with defaults and change callbacks,
// INotifyPropertyChanged, BindingContext inheritance, and Source/BindingContext bindings over a dotted path (OneWay, TwoWay).
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        private BindableProperty() { }

        public string PropertyName { get; private init; }
        public Type ReturnType { get; private init; }
        public object DefaultValue { get; private init; }
        public BindingMode DefaultBindingMode { get; private init; }
        internal Func<BindableObject, object, bool> Validate { get; private init; }
        internal BindingPropertyChangedDelegate Changed { get; private init; }
        internal BindingPropertyChangedDelegate Changing { get; private init; }
        internal Func<BindableObject, object, object> Coerce { get; private init; }
        internal Func<BindableObject, object> DefaultCreator { get; private init; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, Func<BindableObject, object, bool> validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangedDelegate propertyChanging = null,
            Func<BindableObject, object, object> coerceValue = null, Func<BindableObject, object> defaultValueCreator = null) => new()
        {
            PropertyName = propertyName, ReturnType = returnType, 
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
            Validate = validateValue, Changed = propertyChanged, Changing = propertyChanging, Coerce = coerceValue, DefaultCreator = defaultValueCreator,
        };

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, Func<BindableObject, object, bool> validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangedDelegate propertyChanging = null,
            Func<BindableObject, object, object> coerceValue = null, Func<BindableObject, object> defaultValueCreator = null) =>
            Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public override string ToString() => PropertyName;
    }

    public partial class BindableObject
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), propertyChanged: (b, _, _) => b.BindingContextSet());

        private readonly Dictionary<BindableProperty, object> _values = new();
        private readonly Dictionary<BindableProperty, BindingExpression> _bindings = new();
        private bool _ownContext;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            lock (_values)
            {
                if (_values.TryGetValue(property, out var value)) return value;
                return property.DefaultCreator == null ? property.DefaultValue : _values[property] = property.DefaultCreator(this);
            }
        }

        /// <summary>
        /// MAUI's SetValue also removes a OneWay binding on the property. This stub keeps the
        /// binding, so a later change in the source overwrites the value set here.
        /// </summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty) _ownContext = true;
            SetValueCore(property, value, null);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            // Only Binding is handled. Any other BindingBase, such as the MultiBinding that MAUI
            // supports, fails this cast with an InvalidCastException.
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.Remove(property, out var expression)) expression.Detach();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (!bindable._ownContext) bindable.SetValueCore(BindingContextProperty, value, null);
        }

        internal void SetValueCore(BindableProperty property, object value, BindingExpression from)
        {
            value = ConvertTo(value, property.ReturnType);
            if (property.Coerce != null) value = property.Coerce(this, value);
            if (property.Validate != null && !property.Validate(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            var old = GetValue(property);
            if (Equals(old, value)) return;
            property.Changing?.Invoke(this, old, value);
            lock (_values) _values[property] = value;
            Changed(property, old, value, from);
        }

        private void Changed(BindableProperty property, object old, object value, BindingExpression from)
        {
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old, value);
            if (from == null && _bindings.TryGetValue(property, out var expression)) expression.PushToSource(value);
        }

        private void BindingContextSet()
        {
            foreach (var expression in _bindings.Values.Where(e => e.UsesContext).ToArray()) expression.Apply();
            if (this is Element element)
                foreach (var child in element.LogicalChildren.ToArray()) SetInheritedBindingContext(child, BindingContext);
        }

        internal static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(string)) return value.ToString();
            var cast = target.GetMethod("op_Implicit", new[] { value.GetType() });
            if (cast != null) return cast.Invoke(null, new[] { value });
            try { return target.IsEnum ? Enum.ToObject(target, value) : System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException) { return value; }
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    // One binding applied to one target property: walks the path from Source (or the target's BindingContext), listens to every
    // INotifyPropertyChanged on the way, and writes back to the path's last property in TwoWay / OneWayToSource mode.
    internal sealed class BindingExpression(BindableObject target, BindableProperty property, Binding binding)
    {
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _watched = new();
        private object _leaf;
        private PropertyInfo _leafProperty;
        private bool _busy;

        internal bool UsesContext => binding.Source == null;

        private BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        internal void Apply()
        {
            Detach();
            var parts = (binding.Path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var value = binding.Source ?? target.BindingContext;
            var resolved = true;
            for (var i = 0; i < parts.Length; i++)
            {
                if (value == null) { resolved = false; break; }
                var name = parts[i];
                if (value is INotifyPropertyChanged source && Mode != BindingMode.OneTime)
                {
                    PropertyChangedEventHandler handler = (_, e) => { if (!_busy && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)) Apply(); };
                    source.PropertyChanged += handler;
                    _watched.Add((source, handler));
                }
                // Only plain properties are looked up. A path segment with an indexer such as
                // Items[0], which MAUI bindings accept, finds no property here, so the binding is
                // unresolved and uses its fallback.
                var info = value.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (info == null) { resolved = false; break; }
                if (i == parts.Length - 1) { _leaf = value; _leafProperty = info; }
                value = info.GetValue(value);
            }
            if (Mode == BindingMode.OneWayToSource) { PushToSource(target.GetValue(property)); return; }
            if (!resolved) value = binding.FallbackValue ?? property.DefaultValue;
            else
            {
                if (binding.Converter != null) value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (binding.StringFormat != null) value = string.Format(binding.StringFormat, value);
                value ??= binding.TargetNullValue;
            }
            _busy = true;
            try { target.SetValueCore(property, value, this); }
            finally { _busy = false; }
        }

        internal void PushToSource(object value)
        {
            if (_busy || Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource) || _leafProperty?.CanWrite != true) return;
            if (binding.Converter != null) value = binding.Converter.ConvertBack(value, _leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            _busy = true;
            try { _leafProperty.SetValue(_leaf, BindableObject.ConvertTo(value, _leafProperty.PropertyType)); }
            finally { _busy = false; }
        }

        internal void Detach()
        {
            foreach (var (source, handler) in _watched) source.PropertyChanged -= handler;
            _watched.Clear();
            _leaf = null;
            _leafProperty = null;
        }
    }
}
