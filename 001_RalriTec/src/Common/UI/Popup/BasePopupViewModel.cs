/*
 * Adds a SetProperty helper to the Mopups pre-baked PopupViewModel for derived popup view models.
 */
using System.Runtime.CompilerServices;
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup;

public abstract class BasePopupViewModel<T> : PopupViewModel<T>
{
    protected BasePopupViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
    }

    protected BasePopupViewModel(IPreBakedMopupService popupService, int heightRequest, int widthRequest) : base(popupService, heightRequest, widthRequest)
    {
    }

    /// <summary>
    /// Compares with the type's default equality. If the values are equal it returns false and
    /// raises nothing; otherwise it stores the value and raises PropertyChanged with the caller's
    /// member name.
    /// </summary>
    protected bool SetProperty<TF>(ref TF field, TF value, [CallerMemberName] string name = null)
    {
        if (EqualityComparer<TF>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(name);
        return true;
    }
}
