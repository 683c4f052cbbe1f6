/*
 * Code-behind of a page whose generic base ties it to a view model, navigation arguments and a
 * bool result.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using RalriTec.Common.UI.Abstract;

namespace RalriTec.UI.ClinicalHours.Violations;

public partial class ViolationsListPage : BasePageWithResult<ViolationsListPageViewModel, ViolationListNavigationArgs, bool>
{
    public ViolationsListPage()
    {
        // Builds the controls declared in the matching XAML; without this call the page renders
        // empty.
        InitializeComponent();
    }
}
