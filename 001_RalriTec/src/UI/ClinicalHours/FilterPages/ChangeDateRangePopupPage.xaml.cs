using Mopups.PreBaked.Interfaces;
using RalriTec.Common.UI.Popup;

namespace RalriTec.UI.ClinicalHours.FilterPages;

/// <summary>
/// The popup view for selecting the date range.
/// </summary>
public partial class ChangeDateRangePopupPage : BasePopupPage,
    IGenericViewModel<ChangeDateRangePopupPageViewModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeDateRangePopupPage"/> class.
    /// </summary>
    public ChangeDateRangePopupPage() => this.InitializeComponent();

    /// <summary>
    /// Gets the view model.
    /// </summary>
    /// <returns>The view model.</returns>
    public ChangeDateRangePopupPageViewModel GetViewModel() =>
        this.BindingContext as ChangeDateRangePopupPageViewModel;

    /// <summary>
    /// Sets the view model.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    public void SetViewModel(ChangeDateRangePopupPageViewModel viewModel) =>
        this.BindingContext = viewModel;

}
