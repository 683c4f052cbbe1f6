// Stand-in for the Mopups package: a popup stack (each popup shown is printed) and the PreBaked service that returns a popup's result.
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Pages;
using Mopups.PreBaked.AbstractClasses;
using Mopups.PreBaked.Interfaces;
using Mopups.Services;

namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }

        public ICommand BackgroundClickedCommand { get; set; }

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Mopups.Animations
{
    public class ScaleAnimation : IPopupAnimation { }
}

namespace Mopups.Interfaces
{
    public interface IPopupAnimation { }

    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page);
        Task PopAsync();
        Task RemovePageAsync(PopupPage page);
    }
}

namespace Mopups.Services
{
    public sealed class MopupService : IPopupNavigation
    {
        private readonly List<PopupPage> _stack = new();

        public static IPopupNavigation Instance { get; } = new MopupService();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        /// <summary>
        /// Adds the page even if it is already on the stack, where Mopups throws; there is no
        /// animate flag, and the page is printed, not drawn.
        /// </summary>
        public Task PushAsync(PopupPage page)
        {
            lock (_stack) _stack.Add(page);
            page.Parent = Application.Current;
            var text = string.Join(" - ", new[] { "Message", "Details" }
                .Select(name => page.BindingContext?.GetType().GetProperty(name)?.GetValue(page.BindingContext) as string).Where(value => !string.IsNullOrEmpty(value)));
            StandIn.Phone.Show($"Popup: {page.GetType().Name}{(string.IsNullOrEmpty(text) ? "" : $": {text}")}");
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// An empty stack does nothing here; Mopups throws.
        /// </summary>
        public Task PopAsync() => RemovePageAsync(PopupStack.LastOrDefault());

        /// <summary>
        /// A page not on the stack is ignored here, where Mopups throws.
        /// </summary>
        public Task RemovePageAsync(PopupPage page)
        {
            bool removed;
            lock (_stack) removed = page != null && _stack.Remove(page);
            if (!removed) return Task.CompletedTask;
            StandIn.Phone.Show($"Popup closed: {page.GetType().Name}");
            page.SendDisappearing();
            page.Parent = null;
            (page.BindingContext as IPopupResult)?.CloseWithoutResult();
            return Task.CompletedTask;
        }
    }
}

namespace Mopups.PreBaked.AbstractClasses
{
    public abstract class BasePopupViewModel : BindableObject { }

    internal interface IPopupResult
    {
        void CloseWithoutResult();
    }

    public abstract class PopupViewModel<TReturnable> : BasePopupViewModel, IPopupResult
    {
        private TaskCompletionSource<TReturnable> _result = new();

        protected PopupViewModel(IPreBakedMopupService popupService) => PopupService = popupService;

        protected PopupViewModel(IPreBakedMopupService popupService, int heightRequest, int widthRequest) : this(popupService)
        {
            HeightRequest = heightRequest;
            WidthRequest = widthRequest;
        }

        protected IPreBakedMopupService PopupService { get; }

        public int HeightRequest { get; set; }

        public int WidthRequest { get; set; }

        internal Task<TReturnable> Result => _result.Task;

        internal void Reset() => _result = new();

        // Closes the popup, then hands the result to whoever awaits PushAsync.
        protected virtual void SafeCloseModal<TPopupType>(TReturnable result) where TPopupType : PopupPage, new()
        {
            var pending = _result;
            Reset();
            PopupService.PopAsync<TPopupType>();
            pending.TrySetResult(result);
        }

        // A popup closed by other means (background tap, popped by type) ends with no result.
        void IPopupResult.CloseWithoutResult() => _result.TrySetResult(default);
    }
}

namespace Mopups.PreBaked.Interfaces
{
    public interface IGenericViewModel<TViewModel> where TViewModel : BasePopupViewModel
    {
        void SetViewModel(TViewModel viewModel);
        TViewModel GetViewModel();
    }

    public interface IPreBakedMopupService
    {
        Task<TReturnable> PushAsync<TViewModel, TPopupPage, TReturnable>(TViewModel modalViewModel)
            where TViewModel : PopupViewModel<TReturnable>
            where TPopupPage : PopupPage, IGenericViewModel<TViewModel>, new();

        void PopAsync<TPopupType>() where TPopupType : PopupPage, new();
    }
}

namespace Mopups.PreBaked.Services
{
    public sealed class PreBakedMopupService : IPreBakedMopupService
    {
        private static readonly PreBakedMopupService Instance = new();

        public static IPreBakedMopupService GetInstance() => Instance;

        public Task<TReturnable> PushAsync<TViewModel, TPopupPage, TReturnable>(TViewModel modalViewModel)
            where TViewModel : PopupViewModel<TReturnable>
            where TPopupPage : PopupPage, IGenericViewModel<TViewModel>, new()
        {
            modalViewModel.Reset();
            var page = new TPopupPage();
            page.SetViewModel(modalViewModel);
            MopupService.Instance.PushAsync(page);
            return modalViewModel.Result;
        }

        public void PopAsync<TPopupType>() where TPopupType : PopupPage, new()
        {
            if (MopupService.Instance.PopupStack.LastOrDefault(p => p is TPopupType) is { } page) MopupService.Instance.RemovePageAsync(page);
        }
    }
}
