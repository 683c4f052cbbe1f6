/*
 * A MAUI content view whose code-behind only loads the layout declared in its paired XAML file.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.UI.Geofencing.Common.Cells
{
    public partial class GeofenceRecordCell : ContentView
    {
        public GeofenceRecordCell()
        {
            // This builds the controls declared in XAML; without it the view would render empty.
            InitializeComponent();
        }
    }
}
