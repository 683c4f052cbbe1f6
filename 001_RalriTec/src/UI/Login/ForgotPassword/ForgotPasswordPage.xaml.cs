/*
 * Page that receives its view model from the caller and only loads its XAML.
 */
using RalriTec.Common.UI.Abstract;

namespace RalriTec.UI.Login.ForgotPassword;

public partial class ForgotPasswordPage : BasePage<ForgotPasswordPageViewModel>
{
    public ForgotPasswordPage(ForgotPasswordPageViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
    }
}
