/*
 * Extension methods that animate WidthRequest or Label.MaxLines and return a task that completes
 * with true when the animation was cancelled.
 */
namespace UI.Components.Controls
{
    public static class ExtraAnimations
    {
        public static Task<bool> WidthTo(this VisualElement view, double width, uint length = 250, Easing? easing = null)
        {
            var completion = new TaskCompletionSource<bool>();
            // An unmeasured view has a negative Width, so the animation then starts from 0.
            var start = view.Width < 0 ? 0 : view.Width;

            view.Animate(nameof(WidthTo), value => view.WidthRequest = value, start, width, length: length, easing: easing ?? Easing.Linear,
                finished: (_, cancelled) => completion.TrySetResult(cancelled));

            return completion.Task;
        }

        public static Task<bool> MaxLinesTo(this Label label, int maxLines, uint length, Easing easing, Action? finished = null)
        {
            var completion = new TaskCompletionSource<bool>();
            // A negative MaxLines means no limit, so the animation starts from one line instead.
            var start = label.MaxLines < 0 ? 1 : label.MaxLines;

            // Values are rounded because MaxLines only accepts whole lines.
            label.Animate(nameof(MaxLinesTo), value => label.MaxLines = (int)Math.Round(value), start, maxLines, length: length, easing: easing,
                finished: (_, cancelled) =>
                {
                    finished?.Invoke();
                    completion.TrySetResult(cancelled);
                });

            return completion.Task;
        }
    }
}
