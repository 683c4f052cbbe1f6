// Stand-in for Microsoft.Maui.Controls' element hierarchy (BindableObject → Element → VisualElement → View / Page / Layout).
// Every class is partial: behaviours and further members live in the other files of this folder.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public partial interface IView { }
}

namespace Microsoft.Maui.Controls
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public partial class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public partial class Element : BindableObject
    {
        private Element _parent;
        internal readonly List<Element> LogicalChildren = new();

        // Setting the parent hands the parent's BindingContext down and raises Loaded (attached) on visual elements.
        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                _parent?.LogicalChildren.Remove(this);
                _parent = value;
                if (value != null)
                {
                    value.LogicalChildren.Add(this);
                    SetInheritedBindingContext(this, value.BindingContext);
                }
                // Raises only PropertyChanged, whereas Microsoft.Maui.Controls also raises
                // PropertyChanging, ParentChanging and ParentChanged when the parent changes.
                OnPropertyChanged(nameof(Parent));
                (this as VisualElement)?.SetAttached(value != null);
            }
        }
    }

    public partial class NavigableElement : Element { }

    public partial class VisualElement : NavigableElement, IView { }

    public partial class View : VisualElement { }

    public partial class ContentView : View { }

    public abstract partial class Layout : View { }

    public partial class Page : VisualElement { }

    public partial class ContentPage : Page { }

    public partial class Application : Element { }
}
