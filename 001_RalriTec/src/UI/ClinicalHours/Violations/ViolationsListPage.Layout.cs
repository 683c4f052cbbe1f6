/*
 * Builds the page in code: a header with title and close button, a one-pixel divider, then a
 * scrolling legend and a rotation-block list bound to the view model.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Controls;
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.UI.ClinicalHours.Violations;

public partial class ViolationsListPage : BasePageWithResult<ViolationsListPageViewModel, ViolationListNavigationArgs, bool>
{
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary();
        Resources.Add("IsListNotNullOrEmptyConverter", new IsListNotNullOrEmptyConverter());
        Resources.Add("ViolationsTemplate", CreateViolationItemTemplate());
        Resources.Add("ViolationsGroupsTemplate", CreateViolationsGroupTemplate());
        Resources.Add("RotationViolationsItemsTemplate", CreateRotationViolationsItemsTemplate());
        Resources.Add("RotationBlockViolationsTemplate", CreateRotationBlockViolationsItemTemplate());

        Title = "ViolationsListPage";
        BackgroundColor = (Color)FindResource("Secondary60");

        var mainContent = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(56))),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(56)),
                new RowDefinition(new GridLength(1)),
                new RowDefinition(GridLength.Star)),
        };

        var titleLabel = new Label
        {
            Margin = new Thickness(16, 0),
            Style = (Style)FindResource("Heading5"),
            Text = "Clinical Hours Violations",
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
        };
        Grid.SetColumn(titleLabel, 0);
        Grid.SetRow(titleLabel, 0);
        mainContent.Children.Add(titleLabel);

        var closeButton = new ImageButton
        {
            VerticalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("close.png"),
        };
        Grid.SetColumn(closeButton, 1);
        closeButton.SetBinding(ImageButton.CommandProperty, new Binding(nameof(ViolationsListPageViewModel.CloseCommand)));
        mainContent.Children.Add(closeButton);

        var separator = new BoxView
        {
            Color = (Color)FindResource("Secondary40"),
        };
        Grid.SetColumnSpan(separator, 2);
        Grid.SetRow(separator, 1);
        mainContent.Children.Add(separator);

        var scrollView = new ScrollView();
        Grid.SetColumnSpan(scrollView, 2);
        Grid.SetRow(scrollView, 2);

        var scrollContent = new VerticalStackLayout();

        var legendLabel = new Label
        {
            Style = (Style)FindResource("Heading7"),
            Text = "Legend",
            Margin = new Thickness(16, 16, 16, 0),
        };
        scrollContent.Children.Add(legendLabel);

        var legendLayout = new HorizontalStackLayout
        {
            Spacing = 8,
            Margin = new Thickness(16, 8, 16, 0),
        };

        legendLayout.Children.Add(new ViolationStatusIndicator
        {
            Size = 12,
            BorderThickness = 2,
            ViolationStatus = ViolationStatus.NonCompliant,
        });
        legendLayout.Children.Add(new Label
        {
            Style = (Style)FindResource("Caption"),
            Text = "Non-Compliant",
        });

        legendLayout.Children.Add(new ViolationStatusIndicator
        {
            Margin = new Thickness(8, 0, 0, 0),
            Size = 12,
            BorderThickness = 2,
            ViolationStatus = ViolationStatus.Potential,
        });
        legendLayout.Children.Add(new Label
        {
            Style = (Style)FindResource("Caption"),
            Text = "Potential Violation",
        });

        legendLayout.Children.Add(new ViolationStatusIndicator
        {
            Margin = new Thickness(8, 0, 0, 0),
            Size = 12,
            BorderThickness = 2,
            ViolationStatus = ViolationStatus.Compliant,
        });
        legendLayout.Children.Add(new Label
        {
            Style = (Style)FindResource("Caption"),
            Text = "Compliant",
        });

        scrollContent.Children.Add(legendLayout);

        var rotationBlocksLayout = new VerticalStackLayout
        {
            Margin = new Thickness(16, 24, 16, 16),
            Spacing = 16,
        };
        rotationBlocksLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(ViolationsListPageViewModel.RotationBlockViolations)));
        rotationBlocksLayout.SetValue(BindableLayout.ItemTemplateProperty, FindResource("RotationBlockViolationsTemplate"));
        scrollContent.Children.Add(rotationBlocksLayout);

        scrollView.Content = scrollContent;
        mainContent.Children.Add(scrollView);

        Content = mainContent;
    }

    private DataTemplate CreateRotationViolationsItemsTemplate() => new DataTemplate(() => new RotationViolationsItemView());

    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        // Page resources take precedence; a key found in neither dictionary yields null.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
