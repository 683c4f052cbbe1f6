using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics; // For Rect

namespace UI.Components.Controls
{
    /// <summary>
    /// Visibility is checked vertically only. A child counts when its span, from Y+TranslationY
    /// down by its height, touches the range visibleY to visibleY+visibleHeight. Both edges are
    /// inclusive.
    /// </summary>
    public class CustomAbsoluteLayout : AbsoluteLayout
    {
        // Method to get all visible items in AbsoluteLayout that are within a certain viewport (visible area)
        public List<View> GetVisibleItems(double visibleY, double visibleHeight)
        {
            List<View> visibleItems = new List<View>();

            // Loop through each child (item) in the AbsoluteLayout
            foreach (IView child in this.Children)
            {
                var item = child as View;
                // Get the boundary of each item
                Rect itemBounds = item.Bounds;


                // Check if the item's Y position is within the viewport
                if (item.Y + item.TranslationY <= visibleY + visibleHeight && item.Y + item.TranslationY + itemBounds.Height >= visibleY)
                {
                    visibleItems.Add(item);  // Add visible item to the list
                }
            }

            return visibleItems;  // Return the list of visible items
        }
    }
}
