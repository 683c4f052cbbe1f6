using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.Data.Services;

namespace RalriTec.Common.UI.Abstract;

public abstract class BaseViewModel : ObservableObject
{
    private ILogService _logService;
    private INavigationService _navigationService;

    /// <summary>
    /// Services are resolved from ServiceHelper on first access, so derived view models need no
    /// constructor parameters for them.
    /// </summary>
    protected INavigationService NavigationService => _navigationService ??= ServiceHelper.GetService<INavigationService>();

    protected ILogService LogService => _logService ??= ServiceHelper.GetService<ILogService>();

    public virtual Task InitializeAsync()
    {
        return Task.CompletedTask;
    }

    public virtual void OnViewAppearing() { }

    public virtual void OnViewDisappearing() { }
    
    /// <summary>
    /// Handles the back button
    /// </summary>
    /// <returns>Returns true if handled or false if default behaviour should apply</returns>
    public virtual bool OnBackButton()
    {
        return false;
    }
    
    /// <summary>
    /// Creates a command that runs the task wrapped with the loading indicator
    /// </summary>
    /// <param name="task">Task to run</param>
    /// <returns>Command that wraps the task</returns>
    protected IAsyncRelayCommand CreateCommandWithLoading(Func<Task> task)
    {
        // task() is invoked on every execution, so each run gets a new task. With
        // FlowExceptionsToTaskScheduler, a failure does not throw from the command; it stays on
        // the execution task and reaches the task scheduler if unobserved.
        return new AsyncRelayCommand(() => LoadingWrapper.WrapWithLoading(task()), AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
    }
    
    /// <summary>
    /// Creates a command that runs the task wrapped with the loading indicator
    /// </summary>
    /// <param name="task">Task to run</param>
    /// <typeparam name="TParam">Type of the parameter passed to the task</typeparam>
    /// <returns>Command that wraps the task</returns>
    protected IAsyncRelayCommand<TParam> CreateCommandWithLoading<TParam>(Func<TParam, Task> task)
    {
        // Same as the parameterless overload; the command parameter is passed straight to the
        // task.
        return new AsyncRelayCommand<TParam>(param => LoadingWrapper.WrapWithLoading(task(param)), AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
    }
}

/// <summary>
/// View model that is set up with a parameter
/// </summary>
public abstract class BaseViewModel<TParameter> : BaseViewModel
{
    /// <summary>
    /// Setup view model with given parameter
    /// </summary>
    /// <param name="parameter">Parameter of the view model</param>
    public abstract void Prepare(TParameter parameter);
}
