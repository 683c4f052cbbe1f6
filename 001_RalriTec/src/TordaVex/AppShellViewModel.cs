using CommunityToolkit.Mvvm.ComponentModel;
using RalriTec.Domain.Models.ClinicalHours;
using RalriTec.Domain.Models.Geofences;
using RalriTec.UI.Base;
using RalriTec.UI.Geofencing.Map;
using RalriTec.UI.Menu;
using RalriTec.UI.MyQuickPass;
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
