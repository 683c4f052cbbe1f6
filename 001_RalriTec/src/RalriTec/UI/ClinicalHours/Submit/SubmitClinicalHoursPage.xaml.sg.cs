using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;

namespace RalriTec.UI.ClinicalHours.Submit {
    public partial class SubmitClinicalHoursPage
    {
        private sealed partial class en
        {
            internal object LoadDataTemplate()
            {
                var content = new ContentView();
                var grid = new Grid();
                var itemCheckbox = new SfCheckBox();

                var nameScope = new NameScope();
                NameScope.SetNameScope(content, nameScope);
                ((INameScope)nameScope).RegisterName("itemCheckbox", itemCheckbox);
                if (itemCheckbox.StyleId == null)
                {
                    itemCheckbox.StyleId = "itemCheckbox";
                }

                content.BackgroundColor = (Color)LookupResource("Secondary60");

                grid.ColumnSpacing = 12;
                grid.ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(4)),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star));
                grid.RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(new GridLength(14)),
                    new RowDefinition(new GridLength(20)),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(new GridLength(14)),
                    new RowDefinition(new GridLength(1)));

                var selectedTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = LookupResource("PrimaryTransparent20")
                });
                grid.Triggers.Add(selectedTrigger);

                var unselectedTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                unselectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = LookupResource("Secondary60")
                });
                grid.Triggers.Add(unselectedTrigger);

                var activityBar = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(0)
                };
                activityBar.SetBinding(VisualElement.BackgroundColorProperty, "Activity.ActivityColor");
                Grid.SetColumn(activityBar, 0);
                Grid.SetRow(activityBar, 1);
                Grid.SetRowSpan(activityBar, 3);
                grid.Children.Add(activityBar);

                Grid.SetColumn(itemCheckbox, 1);
                Grid.SetRow(itemCheckbox, 1);
                itemCheckbox.SetBinding(SfCheckBox.IsCheckedProperty, "IsChecked");
                itemCheckbox.TickColor = Colors.White;
                itemCheckbox.CheckedColor = (Color)LookupResource("Primary20");
                itemCheckbox.UncheckedColor = Colors.White;
                itemCheckbox.Margin = new Thickness(-10, 0, -4, 0);
                itemCheckbox.Scale = 0.75;
                var timesheetList = LookupName("timesheetList", nameScope, _scope122, _scope100, _scope91, _scope0);
                itemCheckbox.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsDeleteMode", source: timesheetList));
                grid.Children.Add(itemCheckbox);

                var dateRow = new HorizontalStackLayout();
                Grid.SetColumn(dateRow, 2);
                Grid.SetRow(dateRow, 1);

                var violationImage = new Image
                {
                    Margin = new Thickness(0, 0, 4, 0),
                    Source = ImageSource.FromFile("c_h_user_timesheet_item_violation.png"),
                    VerticalOptions = LayoutOptions.Center
                };
                dateRow.Children.Add(violationImage);

                var dayLabel = new Label
                {
                    Style = (Style)LookupResource("Caption"),
                    VerticalOptions = LayoutOptions.Center
                };
                dayLabel.SetBinding(Label.TextProperty, "Date.Day");
                dateRow.Children.Add(dayLabel);

                var firstSeparator = new BoxView
                {
                    Margin = new Thickness(8, 0),
                    WidthRequest = 1,
                    Color = (Color)LookupResource("Secondary30")
                };
                dateRow.Children.Add(firstSeparator);

                var hoursLabel = new Label
                {
                    Style = (Style)LookupResource("Caption"),
                    VerticalOptions = LayoutOptions.Center
                };
                hoursLabel.SetBinding(Label.TextProperty, "Date.Hours");
                dateRow.Children.Add(hoursLabel);

                var secondSeparator = new BoxView
                {
                    Margin = new Thickness(8, 0),
                    WidthRequest = 1,
                    Color = (Color)LookupResource("Secondary30")
                };
                dateRow.Children.Add(secondSeparator);

                var durationLabel = new Label
                {
                    Style = (Style)LookupResource("Caption"),
                    VerticalOptions = LayoutOptions.Center
                };
                durationLabel.SetBinding(Label.TextProperty, "Date.Duration");
                dateRow.Children.Add(durationLabel);

                grid.Children.Add(dateRow);

                var activityLabel = new Label
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    Style = (Style)LookupResource("Heading6")
                };
                Grid.SetColumn(activityLabel, 2);
                Grid.SetRow(activityLabel, 2);
                activityLabel.SetBinding(Label.TextProperty, "Activity.Name");
                grid.Children.Add(activityLabel);

                var locationRow = new HorizontalStackLayout
                {
                    Margin = new Thickness(0, 4, 0, 0)
                };
                Grid.SetColumn(locationRow, 2);
                Grid.SetRow(locationRow, 3);
                locationRow.SetBinding(VisualElement.IsVisibleProperty, "IsMyQuickPass");

                var locationImage = new Image
                {
                    Margin = new Thickness(0, 0, 4, 0),
                    Source = ImageSource.FromFile("c_h_user_timesheet_item_location.png"),
                    VerticalOptions = LayoutOptions.Center
                };
                locationRow.Children.Add(locationImage);

                var locationLabel = new Label
                {
                    Style = (Style)LookupResource("CaptionSecondary")
                };
                locationLabel.SetBinding(Label.TextProperty, "Location.LocationName");
                locationRow.Children.Add(locationLabel);

                grid.Children.Add(locationRow);

                var bottomLine = new BoxView
                {
                    Color = (Color)LookupResource("Secondary30")
                };
                Grid.SetColumnSpan(bottomLine, 3);
                Grid.SetRow(bottomLine, 5);
                grid.Children.Add(bottomLine);

                content.Content = grid;
                return content;
            }

            private object LookupResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }
                return null;
            }

            private static object LookupName(string name, params INameScope[] scopes)
            {
                foreach (var scope in scopes)
                {
                    var value = scope?.FindByName(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
                return null;
            }
        }
    }
}
