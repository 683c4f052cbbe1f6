/*
 * Bindable activity model whose check and selection flags raise change notifications. Each
 * check-state assignment is also reported to a callback supplied by the owner, which receives the
 * activity id and the new state.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class ActivityEntity : ObservableObject
{
    public int ActivityId { get; set; }
    public string? Name { get; set; }
    public string? Color { get; set; }
    /// <summary>
    /// Parsed from the Color string on every read, with no caching; Color.FromArgb takes a hex
    /// string such as "#FF8800".
    /// </summary>
    public Microsoft.Maui.Graphics.Color ActivityColor => Microsoft.Maui.Graphics.Color.FromArgb(Color);

    private bool _isSelected;
    private bool _isChecked;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            SetProperty(ref _isChecked, value);
            // The callback runs on every assignment, even when SetProperty finds the value
            // unchanged and raises no notification.
            OnActivityChecked?.Invoke(ActivityId, _isChecked);
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public Action<int, bool>? OnActivityChecked { get; set; }

    /// <summary>
    /// IsChecked is assigned before OnActivityChecked in this initializer, so cloning does not fire
    /// the callback; afterwards the clone shares the original's delegate and notifies the same
    /// listener.
    /// </summary>
    public ActivityEntity Clone()
    {
        return new ActivityEntity
        {
            ActivityId = ActivityId,
            Name = Name,
            Color = Color,
            IsChecked = IsChecked,
            IsSelected = IsSelected,
            OnActivityChecked = OnActivityChecked
        };
    }
}
