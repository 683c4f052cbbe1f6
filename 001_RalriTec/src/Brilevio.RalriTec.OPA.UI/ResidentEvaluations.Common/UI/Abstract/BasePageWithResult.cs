using Microsoft.Maui.Controls;
using RalriTec.Common.App;

namespace RalriTec.Common.UI.Abstract;

public abstract class BasePageWithResult<TViewModel, TNavigationArgs, TResult>
    : BasePage<TViewModel, TNavigationArgs>, IBasePageWithResult<TResult>
    where TViewModel : BaseViewModel<TNavigationArgs>, IBasePageViewModel<TNavigationArgs>
{
    protected BasePageWithResult() : base(new NavigationAppState())
    {
    }

    protected BasePageWithResult(NavigationAppState navigationAppState) : base(navigationAppState)
    {
    }
}
