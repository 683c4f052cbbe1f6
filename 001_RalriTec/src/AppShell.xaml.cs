/*
 * Hosts the app's shell: it binds to the injected view model and, each time it appears, opens the
 * flyout and tells the menu view model.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Xaml;
using RalriTec.UI.ClinicalHours.Submit;
using RalriTec.UI.Geofencing.Tabs;
using RalriTec.UI.Menu;
using RalriTec.UI.WebView;
using NLog;

namespace RalriTec
{
    public partial class AppShell
    {
        //
        // Properties
        //
        
        private AppShellViewModel _viewModel;


        //
        // Constructors
        //
        
        public AppShell(AppShellViewModel viewModel)
        {
            InitializeComponent();
            
            _viewModel = viewModel;
            // Bindings on the shell resolve against this same view model instance.
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            FlyoutIsPresented = true;
            // The null-conditional calls skip this notification when the view model or its menu
            // view model is null.
            _viewModel?.MenuViewModel?.OnViewAppearing();
        }
    }
}
