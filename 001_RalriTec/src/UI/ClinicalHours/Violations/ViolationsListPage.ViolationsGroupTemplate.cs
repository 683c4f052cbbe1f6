/*
 * Builds the item template for violation groups, where each group becomes a collapsible expander.
 * Its header shows a plus/minus image, a status indicator and the group name, and its body lists
 * the group's violations. Bindings resolve against each group's Violations, ViolationStatus and
 * Name, while the image follows the expander's own IsExpanded state.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Controls;
using Syncfusion.Maui.Expander;

namespace RalriTec.UI.ClinicalHours.Violations;

public partial class ViolationsListPage : BasePageWithResult<ViolationsListPageViewModel, ViolationListNavigationArgs, bool>
{
	private DataTemplate CreateViolationsGroupTemplate()
	{
		// The factory runs once per rendered group, so each group gets its own expander and
		// controls, and the trigger below binds to that instance's expander.
		return new DataTemplate(() =>
		{
			var violationsGroupExpander = new SfExpander
			{
				BackgroundColor = (Color)Application.Current.Resources["Secondary50"],
				HeaderIconPosition = ExpanderIconPosition.None
			};

			var roundedButton = new ImageButton
			{
				Margin = new Thickness(0, 0, 4, 0), // Add right margin for spacing
				BackgroundColor = (Color)Application.Current.Resources["BlackTransparent20"],
				HeightRequest = 20,
				MinimumHeightRequest = 20,
				WidthRequest = 20,
				MinimumWidthRequest = 20,
				CornerRadius = 4,
				Padding = new Thickness(4),
				InputTransparent = true, // Tap goes through to parent
				VerticalOptions = LayoutOptions.Center,
				Source = ImageSource.FromFile("plus.png")
			};
			Grid.SetColumn(roundedButton, 0);

			// Visibility is derived from the Violations collection through the
			// IsListNotNullOrEmptyConverter resource, looked up with FindResource.
			roundedButton.SetBinding(ImageButton.IsVisibleProperty, new Binding("Violations", converter: (IValueConverter)FindResource("IsListNotNullOrEmptyConverter")));
			
			// While the expander is expanded the image switches to minus.png; once it collapses
			// the setter is undone and plus.png returns.
			var trigger = new DataTrigger(typeof(ImageButton))
			{
				Binding = new Binding("IsExpanded", source: violationsGroupExpander),
				Value = "True"
			};
			trigger.Setters.Add(new Setter
			{
				Property = ImageButton.SourceProperty,
				Value = ImageSource.FromFile("minus.png")
			});

			var innerStackLayout = new HorizontalStackLayout()
			{
				Spacing = 8,
				Padding = new Thickness(12, 8)
			};
			roundedButton.Triggers.Add(trigger);
			innerStackLayout.Children.Add(roundedButton);

			var statusIndicator = new ViolationStatusIndicator()
			{
				Size = 16,
				BorderThickness = 3
			};
			statusIndicator.SetBinding(ViolationStatusIndicator.ViolationStatusProperty, "ViolationStatus");
			innerStackLayout.Children.Add(statusIndicator);
			
			var label = new Label
			{
				Style = (Style)Application.Current.Resources["Heading6"],
				VerticalOptions = LayoutOptions.Center
			};
			label.SetBinding(Label.TextProperty, "Name");

			innerStackLayout.Children.Add(label);

			violationsGroupExpander.Header = innerStackLayout;

			var container = new VerticalStackLayout
			{
				BackgroundColor = (Color)Application.Current.Resources["Secondary40"],
				Spacing = 1
			};
			// Prefers a ViolationsTemplate from the page's resources and falls back to the
			// application-level one.
			container.SetValue(BindableLayout.ItemTemplateProperty,
				Resources.TryGetValue("ViolationsTemplate", out var violationsTemplate)
					? violationsTemplate
					: Application.Current.Resources["ViolationsTemplate"]);
		
			// Each item in Violations is rendered with that template as a child of the container.
			container.SetBinding(BindableLayout.ItemsSourceProperty, "Violations");
			
			violationsGroupExpander.Content = container;
			
			return violationsGroupExpander;

		});
	}
}
