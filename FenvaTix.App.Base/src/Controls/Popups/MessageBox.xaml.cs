using FenvaTix.App.Base.Extensions;
using Mopups.Pages;
using Mopups.Services;

namespace FenvaTix.App.Base.Controls.Popups;

/// <summary>
/// A dialog with a title, a message and a row of buttons. A tapped button closes the dialog first,
/// then runs its action, so the action may push or pop pages itself.
/// </summary>
public partial class MessageBox : PopupPage
{
	public class Button
	{
		public string Title { get; set; }

		public bool IsPrimary { get; set; }

		public System.Action Action { get; set; }
	}

	public string Message { get; set; }

	public List<Button> Buttons { get; set; } = new List<Button>();

	public bool HasTitle => !string.IsNullOrEmpty(Title);

	private bool _ClickLock = false;

	public MessageBox()
	{
		InitializeComponent();
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();

		// Title, Message and Buttons are set by an object initializer, after the constructor.
		OnPropertyChanged(nameof(Message));
		OnPropertyChanged(nameof(HasTitle));
		buttonsLayout.Children.Clear();
		foreach (var button in Buttons)
		{
			var view = new Microsoft.Maui.Controls.Button
			{
				Text = button.Title,
				Style = DCApplication.Instance.GetStyleResource(button.IsPrimary ? "PrimaryActionButtonStyle" : "DefaultActionButtonStyle")
			};
			view.Clicked += async (sender, e) =>
			{
				if (_ClickLock)
					return;

				_ClickLock = true;
				await MopupService.Instance.PopAsyncSecure(true);
				button.Action?.Invoke();
			};
			buttonsLayout.Children.Add(new Border { Style = DCApplication.Instance.GetStyleResource("ButtonBorder"), Content = view });
		}
	}
}
