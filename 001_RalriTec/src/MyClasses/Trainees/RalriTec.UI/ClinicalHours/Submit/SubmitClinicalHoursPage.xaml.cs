namespace RalriTec.UI.ClinicalHours.Submit;


using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Plugins;
using RalriTec.Data.Trainees;
using RalriTec.Data.ClinicalHours;
using Microsoft.Maui.Graphics;
using Acr.UserDialogs;

using Source.UI.GeneralList;
using RalriTec.UI.ClinicalHours.Submit;
using UI.ClinicalHours.Submit;
using RalriTec.Common.UI.Controls;
using RalriTec.Common.Client.Abstract;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using Syncfusion.Maui.Popup;
using RalriTec.Common.UI;
using Microsoft.Maui.Layouts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

public partial class SubmitClinicalHoursPage : BasePage<SubmitClinicalHoursPageViewModel>
{
    public SubmitClinicalHoursPage()
    {
        this.InitializeComponent();
        this.BindingContext = this.ViewModel = new SubmitClinicalHoursPageViewModel();
    }
}
