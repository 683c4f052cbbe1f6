/*
 * Base pages bind a view model as the BindingContext, resolving it from the service container
 * unless one is passed in. The parameter variants then call the view model's Prepare from their
 * constructors.
 */
using RalriTec.Common.Data.Helpers;

namespace RalriTec.Common.UI.Abstract;

public abstract partial class BasePage<TViewModel> : ContentPage where TViewModel : BaseViewModel
{
    protected BasePage() : this(ServiceHelper.GetService<TViewModel>())
    {
    }

    protected BasePage(TViewModel viewModel)
    {
        ViewModel = viewModel;
        BindingContext = viewModel;
    }

    public TViewModel ViewModel { get; }
}

public abstract class BasePage<TViewModel, TParameter> : BasePage<TViewModel> where TViewModel : BaseViewModel<TParameter>
{
    /// <summary>
    /// This implicitly chains to BasePage(), so ViewModel is resolved before Prepare runs.
    /// </summary>
    protected BasePage(TParameter parameter)
    {
        ViewModel.Prepare(parameter);
    }
}

public abstract class BasePageWithResult<TViewModel, TResult> : BasePage<TViewModel> where TViewModel : BaseViewModelWithResult<TResult>
{
}

public abstract class BasePageWithResult<TViewModel, TParameter, TResult> : BasePage<TViewModel> where TViewModel : BaseViewModelWithResult<TParameter, TResult>
{
    protected BasePageWithResult(TParameter parameter)
    {
        ViewModel.Prepare(parameter);
    }
}
