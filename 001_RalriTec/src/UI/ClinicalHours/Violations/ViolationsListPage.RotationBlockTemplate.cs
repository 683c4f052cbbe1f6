/*
 * Builds in code the data template for one rotation block's violations: a heading made of a fixed
 * prefix and a bound date range, then a bordered frame wrapping a bindable list of rotation
 * violation items. Styles, colours and the inner item template all come through LookupResource.
 */
using RalriTec.Common.UI.Abstract;
using System;
using Microsoft.Extensions.DependencyInjection;
using RalriTec.Common.UI.Controls;

namespace RalriTec.UI.ClinicalHours.Violations;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViolationsListPage : BasePageWithResult<ViolationsListPageViewModel, ViolationListNavigationArgs, bool>
{
    private DataTemplate CreateRotationBlockViolationsItemTemplate()
    {
        // The factory runs once per realized item, so each item gets its own controls, and the
        // bindings resolve against that item's binding context.
        return new DataTemplate(() =>
        {
            var root = new VerticalStackLayout
            {
                Spacing = 16
            };

            var titleSpan = new Span
            {
                Style = (Style)LookupResource("Heading5"),
                TextColor = (Color)LookupResource("Secondary05"),
                Text = "Rotation Block: "
            };

            var dateRangeSpan = new Span
            {
                Style = (Style)LookupResource("Heading5")
            };
            dateRangeSpan.SetBinding(Span.TextProperty, nameof(RotationBlockViolationsItemViewModel.DateRange));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(titleSpan);
            formattedText.Spans.Add(dateRangeSpan);

            root.Children.Add(new Label
            {
                FormattedText = formattedText
            });

            var itemsLayout = new VerticalStackLayout();
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(RotationBlockViolationsItemViewModel.RotationViolationsItems));
            // The inner item template is set once from resources rather than bound. If the key is
            // found nowhere, it is null.
            itemsLayout.SetValue(BindableLayout.ItemTemplateProperty, LookupResource("RotationViolationsItemsTemplate"));

            var frame = new Frame
            {
                IsClippedToBounds = true,
                BackgroundColor = Colors.Transparent,
                BorderColor = (Color)LookupResource("Secondary40"),
                CornerRadius = 8,
                HasShadow = false,
                Padding = new Thickness(0),
                Content = itemsLayout
            };

            root.Children.Add(frame);

            return root;
        });
    }

    /// <summary>
    /// Page resources are checked before application resources, so a page-level "Heading5" wins
    /// over an app-wide one.
    /// </summary>
    private object LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        // A missing key returns null. The callers then cast that null to Style or Color.
        return null;
    }
}
