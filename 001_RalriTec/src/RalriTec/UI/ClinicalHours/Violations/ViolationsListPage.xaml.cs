using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Common.UI.Abstract;

namespace RalriTec.UI.ClinicalHours.Violations;

public partial class ViolationsListPage : BasePageWithResult<ViolationsListPageViewModel, ViolationListNavigationArgs, bool>
{
    public ViolationsListPage()
    {
        InitializeComponent();

		BindingContextChanged += (_, _) =>
		{
            if(BindingContext is ViolationsListPageViewModel vm)
			{
                vm.GroupedViolations.CollectionChanged += (_, _) =>
                {
                    ViolationsContainer.Clear();
                    foreach (var violationsGroup in vm.GroupedViolations)
                    {
                        ViolationsContainer.Add(
                            new HorizontalStackLayout
                            {
                                Children =
                                {
                                    new Ellipse()
                                    .Size(32)
                                    .Stroke(Colors.Transparent)
                                    .Margins(0, 0, spacing/2 + 2, 0)
                                    .Fill(violationsGroup.ViolationStatus switch
                                    {
                                        ViolationStatus.Pending => Colors.Grey,
                                        ViolationStatus.UnderReview => Colors.Orange,
                                        ViolationStatus.Confirmed => Colors.Red,
                                        ViolationStatus.Dismissed => Colors.Green,
                                        ViolationStatus.AutoDeleted => Colors.Black,
                                        _ => Colors.White
                                    }),

                                    new Label()
                                    .Text(violationsGroup.Name)
                                    .AppThemeColorBinding(
                                        Microsoft.Maui.Controls.Label.TextColorProperty,
                                        nameof(ViolationsGroupItemViewModel.IsViolationSelected),
                                        (true, AppColor.TextBody2InvertedLight.ToAppThemeColor()),
                                        (false, AppColor.TextBody2Light.ToAppThemeColor()))
                                    .FontAttributes(violationsGroup.IsViolationSelected ? FontAttributes.Bold: FontAttributes.None)
                                    .LineBreakMode(LineBreakMode.NoWrap)
                                    .MaximumWidthRequest(((Grid)Content).ColumnDefinitions[1].Width.Value - 16 - 32 - spacing/2 - spacing - 32 - spacing)
                                }
                            });
                    }
                };
			}
        };
	}
}
