/*
 * Adds a map-ready event that code holding the map fires through RaiseOnMapReady.
 */
using Microsoft.Maui.Controls.Maps;

namespace RalriTec.Common.UI.Controls;

public class TordaVexMap : Map
{
    public event EventHandler OnMapReady;

    public void RaiseOnMapReady()
    {
        OnMapReady?.Invoke(this, EventArgs.Empty);
    }
}
