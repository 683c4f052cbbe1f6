/*
 * Draws one event as a rounded frame: a bold title and an optional description, both bound to the
 * model, on a background colored by the model's type. The overlay variant lays that content in a
 * three-row grid, with a drag area covering all rows and top and bottom resize handles. Red
 * background marks the error state that the drag-and-drop view reads back through IsErrorState.
 */
using UI.Components.Models;

namespace UI.Components.Controls;

public class EventView : Frame
{
    /// <summary>
    /// Normal background, chosen by model type and restored by SetNormalState.
    /// </summary>
    private readonly Color _color;
    private Label _title;
    private Label _description;

    /// <summary>
    /// Title and description follow the model's properties through bindings instead of being copied
    /// once.
    /// </summary>
    public EventView(BaseDragNDropModel eventModel, bool isTempView = false, bool descriptionVisible = true)
    {
        HasShadow = false;
        Padding = 0;
        CornerRadius = 4;

        var layout = new StackLayout { Spacing = 0 };
        _title = new Label
        {
            Style = ResourcesProvider.Get<Style>("Caption"),
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(4, 4, 4, 0)
        };
        _title.SetBinding(Label.TextProperty, new Binding("Title", source: eventModel));

        layout.Children.Add(_title);

        if (descriptionVisible)
        {

            _description = new Label
            {
                Style = ResourcesProvider.Get<Style>("Small"),
                TextColor = Colors.White,
                Margin = new Thickness(4, 0, 4, 0)
            };
            _description.SetBinding(Label.TextProperty, new Binding("Description", source: eventModel));

            layout.Children.Add(_description);
        }

        // Only BasicEventModel and CriticalEventModel get a color here.
        if(eventModel is BasicEventModel)
        {
            _color = Color.FromArgb("#820497");
        }
        else if (eventModel is CriticalEventModel)
        {
            _color = Color.FromArgb("#082fbe");
        }

        BackgroundColor = _color;

        // Overlay variant: a white border, plus handles for the drag-and-drop view to attach its
        // recognizers to.
        if (isTempView)
        {
            BorderColor = Colors.White;

            // Rows of 14, star and 14; the outer rows hold the resize handles.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height =14},
                    new RowDefinition{Height = GridLength.Star},
                    new RowDefinition{Height =14}
                }
            };

            // The content spans all three rows, so the whole overlay can be dragged; the handles
            // are added later and sit above it in the outer rows.
            TempMiddleDnDView = layout;
            Grid.SetRow(TempMiddleDnDView, 0);
            Grid.SetRowSpan(TempMiddleDnDView, 3);
            grid.Children.Add(TempMiddleDnDView);

            // With no row set it falls into row 0: a 60-wide touch area around a thin visible bar.
            TempTopResizeView = new ContentView
            {
                BackgroundColor = Colors.Transparent,
                HeightRequest = 14,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                Content = new BoxView
                {
                    Color = Colors.White,
                    HeightRequest = 6,
                    WidthRequest = 50,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            grid.Children.Add(TempTopResizeView);
            TempBottomResizeView = new ContentView
            {
                BackgroundColor = Colors.Transparent,
                HeightRequest = 14,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                Content = new BoxView
                {
                    Color = Colors.White,
                    HeightRequest = 6,
                    WidthRequest = 50,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            // Row 2, with its bar aligned to the bottom.
            Grid.SetRow(TempBottomResizeView, 2);
            grid.Children.Add(TempBottomResizeView);

            Content = grid;
        }
        else
        {
            Content = layout;
        }
    }

    public View TempTopResizeView { get; private set; }

    public View TempMiddleDnDView { get; private set; }
    public View TempBottomResizeView { get; private set; }
    /// <summary>
    /// The error state is stored only as the background color.
    /// </summary>
    public bool IsErrorState => BackgroundColor == Colors.Red;

    public void SetErrorState()
    {
        this.BackgroundColor = Colors.Red;
    }

    public void SetNormalState()
    {
        this.BackgroundColor = _color;
    }

    /// <summary>
    /// Clears the handle references after the drag-and-drop view has removed its recognizers from
    /// them.
    /// </summary>
    public void Release()
    {
        TempTopResizeView = null;
        TempMiddleDnDView = null;
        TempBottomResizeView = null;
    }
}
