using Microsoft.Maui.Controls;
using RalriTec.Common.App;

namespace RalriTec.Common.UI.Abstract;

public abstract class BasePageWithResult<TViewModel, TResult>
    : BasePage<TViewModel>, IBasePageWithResult<TResult>
    where TViewModel : BaseViewModel, IBasePageViewModel
{
    protected BasePageWithResult() : base(new NavigationAppState())
    {
    }
}
