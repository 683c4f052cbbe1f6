/*
 * Builds, in code, the MAUI item template for the violations list page, plus a helper that
 * resolves styles and colors by key. CreateViolationItemTemplate returns a DataTemplate that
 * stacks a heading, the bound description, an explanation header with an Edit button, and a review
 * section inside a tinted grid. Every style and color lookup goes through GetResource, which
 * checks the page's resources before the application's.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RalriTec.Common.UI.Abstract;

namespace RalriTec.UI.ClinicalHours.Violations
{
    public partial class ViolationsListPage : BasePageWithResult<ViolationsListPageViewModel, ViolationListNavigationArgs, bool>
    {
        private DataTemplate CreateViolationItemTemplate()
        {
            // The lambda builds a fresh view tree each time the template is instantiated, so items
            // share no controls; only the description is bound, and it resolves against each
            // item's BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    BackgroundColor = this.GetResource<Color>("Secondary60")
                };

                // The translucent BlackTransparent10 layer sits over the Secondary60 grid
                // background, so the two colors blend.
                var content = new VerticalStackLayout
                {
                    BackgroundColor = this.GetResource<Color>("BlackTransparent10"),
                    Padding = new Thickness(16)
                };

                var violationLabel = new Label
                {
                    Style = this.GetResource<Style>("Heading5"),
                    Text = "Violation"
                };
                content.Children.Add(violationLabel);

                var descriptionLabel = new Label
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    Style = this.GetResource<Style>("Body")
                };
                // The path is a property-name string, so the binding resolves by name at runtime
                // and no compiler check tracks Description.
                descriptionLabel.SetBinding(Label.TextProperty, nameof(ViolationItemViewModel.Description));
                content.Children.Add(descriptionLabel);

                var explanationHeader = new HorizontalStackLayout
                {
                    Margin = new Thickness(0, 16, 0, 0)
                };

                var explanationLabel = new Label
                {
                    Style = this.GetResource<Style>("Heading7"),
                    Text = "Explanation"
                };
                explanationHeader.Children.Add(explanationLabel);

                var editButton = new Button
                {
                    Style = this.GetResource<Style>("ButtonSmallTransparentPrimary"),
                    FontSize = 12,
                    HeightRequest = 16,
                    Text = "Edit"
                };
                explanationHeader.Children.Add(editButton);
                content.Children.Add(explanationHeader);

                // The explanation and review texts are fixed strings, not bindings, so every item
                // shows the same wording.
                var explanationText = new Label
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    Style = this.GetResource<Style>("Body"),
                    Text = "Humanistic attention to patient/family needs."
                };
                content.Children.Add(explanationText);

                var reviewLabel = new Label
                {
                    Margin = new Thickness(0, 16, 0, 0),
                    Style = this.GetResource<Style>("Heading7"),
                    Text = "Administrator’s Review"
                };
                content.Children.Add(reviewLabel);

                var reviewText = new Label
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    TextColor = this.GetResource<Color>("Gray20"),
                    Style = this.GetResource<Style>("Body"),
                    Text = "No feedback"
                };
                content.Children.Add(reviewText);

                grid.Children.Add(content);
                return grid;
            });
        }

        private T GetResource<T>(string key)
        {
            // Page resources win over application resources for the same key; the null-conditional
            // covers a missing Application.Current, and "== true" turns its null result into
            // false.
            if (this.Resources.TryGetValue(key, out var value)
                || Application.Current?.Resources.TryGetValue(key, out value) == true)
            {
                // The cast throws InvalidCastException if the stored value has another type.
                return (T)value;
            }

            // A missing key yields default(T), which is null for Style and Color, rather than an
            // exception.
            return default;
        }
    }
}
