/*
 * Code-behind that only loads this content view's XAML-defined layout.
 */
namespace RalriTec.UI.ClinicalHours.Violations;

public partial class RotationViolationsItemView : ContentView
{
    public RotationViolationsItemView()
    {
        InitializeComponent();
    }
}
