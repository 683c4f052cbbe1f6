/*
 * Defines a page built from its XAML markup that takes an activity filter model and, by its base
 * type arguments, returns one.
 */
using RalriTec.Common.UI.Abstract;
using Microsoft.Maui.Controls;

namespace RalriTec.UI.ClinicalHours.FilterPages;

public partial class ActivitiesFilterPage : BasePageWithResult<ActivitiesFilterPageViewModel, ActivityFilterModel, ActivityFilterModel>
{
	public ActivitiesFilterPage(ActivityFilterModel param) : base(param)
	{
		// Creates the controls declared in this page's XAML.
		InitializeComponent();
	}
}
