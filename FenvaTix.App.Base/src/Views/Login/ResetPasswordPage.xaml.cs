/*
 * Passes the email to the base page, then builds the page's XAML-defined controls.
 */
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Resources;

namespace FenvaTix.App.Base.Views.Login;

public partial class ResetPasswordPage : ResetPasswordPageBase
{
    public ResetPasswordPage(string email)
        : base(email)
    {
        InitializeComponent();
    }
}
