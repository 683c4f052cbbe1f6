/*
 * Page that takes its view model through the constructor, passes it to the shared base page, then
 * builds its XAML layout.
 */
using Microsoft.Extensions.DependencyInjection;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using Syncfusion.Maui.ListView;
namespace RalriTec.UI.ClinicalHours.Submit;

public partial class SubmitClinicalHoursPage : BasePage<SubmitClinicalHoursPageViewModel>
{
    public SubmitClinicalHoursPage(SubmitClinicalHoursPageViewModel viewModel) : base(viewModel)
    {
        // Runs after the base constructor, so the view model is already passed on when the
        // declared controls are created.
        InitializeComponent();
    }
}
