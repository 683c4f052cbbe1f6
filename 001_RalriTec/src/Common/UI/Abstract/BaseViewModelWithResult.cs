/*
 * View models that finish with one result expose it as an awaitable task. The first SetResult
 * completes it, and a back-button press completes it with the default value.
 */
namespace RalriTec.Common.UI.Abstract;

public abstract class BaseViewModelWithResult<TResult> : BaseViewModel
{
    private readonly TaskCompletionSource<TResult> _resultTaskCompletionSource = new();

    public Task<TResult> ResultTask => _resultTaskCompletionSource.Task;
    
    protected void SetResult(TResult result)
    {
        // TrySetResult makes later calls no-ops, so the first result is kept.
        _resultTaskCompletionSource.TrySetResult(result);
    }
    
    public override bool OnBackButton()
    {
        SetResult(default);
        // Returning true suppresses the default back navigation.
        return true;
    }
}

public abstract class BaseViewModelWithResult<TParameter, TResult> : BaseViewModelWithResult<TResult>
{
    public abstract void Prepare(TParameter parameter);
}
