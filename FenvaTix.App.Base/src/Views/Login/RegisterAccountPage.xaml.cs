/*
 * Hands the given registration data to the base page, then builds the XAML-defined view.
 */
using FenvaTix.App.Base.Controls;

namespace FenvaTix.App.Base.Views.Login;

public partial class RegisterAccountPage : RegisterAccountPageBase
{
    public RegisterAccountPage(RegisterPageBase.RegisterAccountData registerAccountData) : base(registerAccountData) { InitializeComponent(); }
}
