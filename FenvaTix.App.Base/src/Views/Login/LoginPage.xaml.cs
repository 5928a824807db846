/*
 * Builds the login page layout and exposes its named controls to the base class through overrides.
 */
using FenvaTix.App.Base.Controls;

namespace FenvaTix.App.Base.Views.Login;
public partial class LoginPage : LoginPageBase
{
	public LoginPage()
	{
		InitializeComponent();
	}
	
	/// <summary>
	/// These return controls named in the XAML, so they stay null until InitializeComponent runs.
	/// </summary>
	public override PasswordEntry passwordEntry => password;
	public override Grid loading => Loading;
	public override LoadingIndicator loadingIndicator => LoadingIndicator;
}
