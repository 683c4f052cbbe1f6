/*
 * Code-behind for a XAML control that shows a violation status. It exposes size, border thickness
 * and status as bindable properties so pages can set or bind them.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Common.UI.Controls;

public partial class ViolationStatusIndicator : ContentView
{
    /// <summary>
    /// The default size is 16 when nothing sets or binds it.
    /// </summary>
    public static readonly BindableProperty SizeProperty =
        BindableProperty.Create(nameof(Size), typeof(double), typeof(ViolationStatusIndicator), 16d);

    /// <summary>
    /// The default border thickness is 3.
    /// </summary>
    public static readonly BindableProperty BorderThicknessProperty =
        BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(ViolationStatusIndicator), 3d);

    /// <summary>
    /// An indicator with no status set reports NonCompliant.
    /// </summary>
    public static readonly BindableProperty ViolationStatusProperty =
        BindableProperty.Create(nameof(ViolationStatus), typeof(ViolationStatus), typeof(ViolationStatusIndicator), ViolationStatus.NonCompliant);
    
    public ViolationStatusIndicator()
    {
        InitializeComponent();
    }

    public double Size
    {
        // The cast unboxes the stored value, which is a double because the property was registered
        // with typeof(double).
        get => (double)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public double BorderThickness
    {
        get => (double)GetValue(BorderThicknessProperty);
        set => SetValue(BorderThicknessProperty, value);
    }

    public ViolationStatus ViolationStatus
    {
        get => (ViolationStatus)GetValue(ViolationStatusProperty);
        set => SetValue(ViolationStatusProperty, value);
    }
}
