/*
 * Holds the main menu view model passed to the constructor and exposes it read-only, so the shell
 * can reach the menu.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalriTec.UI.Menu;
using RalriTec.UI.WebView;

namespace RalriTec
{
    public class AppShellViewModel
    {
        //
        // Constructors
        //
        
        public AppShellViewModel(MainMenuViewModel menuViewModel)
        {
            MenuViewModel = menuViewModel;
        }
        
        
        //
        // Properties
        //
        
        
        public MainMenuViewModel MenuViewModel { get; }
    }
}
