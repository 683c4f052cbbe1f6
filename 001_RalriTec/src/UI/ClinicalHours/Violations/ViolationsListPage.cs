/*
 * Creates the page from its navigation arguments, which go to the base page, then builds the
 * code-defined layout.
 */
using RalriTec.Common.UI.Abstract;
using Syncfusion.Maui.ListView;
using NLog;

namespace RalriTec.UI.ClinicalHours.Violations;

[XamlFilePath("UI/ClinicalHours/Violations/ViolationsListPage.xaml")]
public partial class ViolationsListPage : BasePageWithResult<ViolationsListPageViewModel, ViolationListNavigationArgs, bool>
{

    public ViolationsListPage(ViolationListNavigationArgs navigationArgs) : base(navigationArgs)
    {
        InitializeComponent();
    }


}
