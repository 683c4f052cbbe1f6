using RalriTec.Common.Data.Extensions;
using RalriTec.Common.Data.Providers;
using RalriTec.Common.Data.Services;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Popup.Undo;
using RalriTec.Data.ClinicalHours.Manager;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using RalriTec.Data.Login.Manager;
using RalriTec.Data.Login.Model.ClinicalHours;
using RalriTec.UI.ClinicalHours.FilterPages;
using Syncfusion.Maui.ListView;
using UI.Components.Models;
using PopUp = RalriTec.UI.ClinicalHours.Delete.DeleteUserTimesheetsPopup;
using PopUpViewModel = RalriTec.UI.ClinicalHours.Delete.DeleteUserTimesheetsPopupViewModel;

namespace RalriTec.UI.ClinicalHours.Submit;

public partial class SubmitClinicalHoursPage : BasePage<SubmitClinicalHoursPageViewModel>
{
    protected override void OnAppearing()
    {
        var firstTabPage = TabPageBarItem.FindByName("SubmitHoursTabBarItem");
        var secondTabPage = TabPageBarItem.FindByName("ViewActivitiesTabBarItem");
        var thirdTabPage = TabPageBarItem.FindByName("ActivityBreakDownTabBarItem");
        var fourthTabPage = TabPageBarItem.FindByName("AddEditTabBarItem");

        firstTabPage.IsVisible = true;
        secondTabPage.IsVisible = false;
        thirdTabPage.IsVisible = false;
        fourthTabPage.IsVisible = false;

        base.OnAppearing();
    }
}
