/*
 * Backs a popup where the user picks a date range type, or custom from/to dates, and hands a
 * DateRangeModel back when the popup closes. The constructor seeds the editable state from the
 * model passed in. Close returns that original model unchanged, while Apply builds a new one from
 * the current selection.
 */
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.UI.Popup;
using Mopups.PreBaked.Interfaces;

namespace RalriTec.UI.ClinicalHours.FilterPages;

public class ChangeDateRangePopupPageViewModel : BasePopupViewModel<DateRangeModel>
{
    private DateRangeModel _prevSelectedValue;
    private DateRangeType _selectedType;
    private DateTime _customFromDate;
    private DateTime _customToDate;

    /// <summary>
    /// Delegates with 0 for both height and width requests.
    /// </summary>
    public ChangeDateRangePopupPageViewModel(IPreBakedMopupService popupService, DateRangeModel selectedDateRangeModel) :
        this(popupService, selectedDateRangeModel, 0, 0)
    {
    }

    public ChangeDateRangePopupPageViewModel(IPreBakedMopupService popupService, DateRangeModel selectedDateRangeModel, int heightRequest, int widthRequest) :
        base(popupService, heightRequest, widthRequest)
    {
        CloseCommand = new RelayCommand(DoClose);
        ApplyCommand = new RelayCommand(DoApply);
        SelectedType = selectedDateRangeModel.DateRangeType;
        // Kept so that closing without applying returns exactly the model the popup was opened
        // with.
        _prevSelectedValue = selectedDateRangeModel;
        // Custom dates start from the incoming model's dates even when its type is not Custom, so
        // switching to Custom shows the last range.
        CustomFromDate = _prevSelectedValue.FromDate;
        CustomToDate = _prevSelectedValue.ToDate;
    }

    public DateTime CustomFromDate { get => _customFromDate; set => SetProperty(ref _customFromDate, value, nameof(CustomFromDate)); }
    public DateTime CustomToDate { get => _customToDate; set => SetProperty(ref _customToDate, value, nameof(CustomToDate)); }
    public DateRangeType SelectedType { get => _selectedType; set => SetProperty(ref _selectedType, value, nameof(SelectedType)); }

    public IRelayCommand ApplyCommand { get; }
    public IRelayCommand CloseCommand { get; }


    private void DoClose()
    {
        SafeCloseModal<ChangeDateRangePopupPage>(_prevSelectedValue);
    }


    private void DoApply()
    {
        if (SelectedType == DateRangeType.Custom)
        {
            // Only here do the edited custom dates reach the result.
            SafeCloseModal<ChangeDateRangePopupPage>(new DateRangeModel(SelectedType, CustomFromDate, CustomToDate));
        }
        else
        {
            // Custom dates are dropped; the new model computes its own range from the current
            // time.
            SafeCloseModal<ChangeDateRangePopupPage>(new DateRangeModel(SelectedType));
        }
    }
}
