/*
 * Shows the menu list's top and bottom shadows while it scrolls, each only when content lies past
 * that edge.
 */
using System.Collections.ObjectModel;
using RalriTec.Data.Menu.Manager.Entity;

namespace RalriTec.UI.Menu;

public partial class MainMenu
{
    public MainMenu()
    {
        InitializeComponent();
    }

    private void MenuList_OnScrolled(object sender, ItemsViewScrolledEventArgs scrolled)
    {
        TopShadow.IsVisible = scrolled.VerticalOffset > 4;

        // With 10 items, the shadow hides once index 9 is visible; a non-matching ItemsSource
        // makes the count null, so it stays shown.
        BottomShadow.IsVisible = scrolled.LastVisibleItemIndex != (menuList.ItemsSource as ObservableCollection<MainMenuItemEntity>)?.Count - 1;
    }
}
