/*
 * Bindable menu item: CounterValue and IsSelected raise change notifications, while
 * UrlForNavigation, MenuIdType and ImageSource are derived from Url and MenuId.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalriTec.Common.Data.Constants;

namespace RalriTec.Data.Menu.Manager.Entity;

public class MainMenuItemEntity : ObservableObject
{
    private bool _isSelected;
    private int _counterValue;

    public int MenuId { get; set; }
    public string Caption { get; set; }
    public string Url { get; set; }
    /// <summary>
    /// Relative URLs get the base URL prefixed; absolute ones pass through.
    /// </summary>
    public string UrlForNavigation => UrlConstants.GetUrlWithBase(Url);
    public MainMenuIdType MenuIdType => (MainMenuIdType)MenuId;
    /// <summary>
    /// MenuId 7 gives the image name "menu_7.png".
    /// </summary>
    public string ImageSource => $"menu_{MenuId}.png";
    public string CounterColorHex { get; set; } = "#EB3333";

    public int CounterValue
    {
        get => _counterValue;
        set => SetProperty(ref _counterValue, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
