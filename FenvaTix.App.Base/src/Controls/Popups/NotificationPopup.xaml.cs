/*
 * Shows a popup message whose background and text colors follow a notification type. Type and
 * Message are bindable properties. Changing Type re-announces the two computed color properties,
 * which read named color resources from DCApplication.Instance. The constructors assign both
 * values before InitializeComponent. The close handler awaits PopAsyncSecure on
 * MopupService.Instance behind a flag, so repeated close events during that await are ignored.
 */
using FenvaTix.App.Base.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Animations;
using Mopups.Pages;
using Mopups.Services;

namespace FenvaTix.App.Base.Controls.Popups;

public partial class NotificationPopup : PopupPage
{

	#region Properties - Public

	/// <summary>
	/// Defaults to an empty string with one-way binding.
	/// </summary>
	public static readonly BindableProperty MessageProperty =
		BindableProperty.Create(nameof(Message), typeof(string), typeof(NotificationPopup), string.Empty,
			BindingMode.OneWay);

	/// <summary>
	/// Each value selects one background key and one text color key in the color getters below.
	/// </summary>
	public enum NotificationPopupType
	{
		Success,
		Error,
		Warn,
		Info
	}

	/// <summary>
	/// Defaults to Success. OnTypeChanged runs on each change so that the computed colors are
	/// refreshed.
	/// </summary>
	public static readonly BindableProperty TypeProperty =
		BindableProperty.Create(nameof(Type), typeof(NotificationPopupType), typeof(NotificationPopup),
			 NotificationPopupType.Success, BindingMode.OneWay, propertyChanged: OnTypeChanged);

	#endregion


	#region Constructors

	public NotificationPopup() : this(NotificationPopupType.Success, string.Empty) { }

	public NotificationPopup(string message) : this(NotificationPopupType.Success, message) { }

	public NotificationPopup(NotificationPopupType type) : this(type, string.Empty) { }

	/// <summary>
	/// Type and Message are assigned before InitializeComponent, so both values are already set
	/// when the XAML content is loaded.
	/// </summary>
	public NotificationPopup(NotificationPopupType type, string message)
	{
		Type = type;
		Message = message;

		InitializeComponent();
	}

	#endregion


	#region Properties

	public string Message
	{
		get { return (string)GetValue(MessageProperty); }
        set { SetValue(MessageProperty, value); }
    }

	#endregion


    #region Methods

	/// <summary>
	/// A null message is stored as an empty string, and the property is only assigned when the
	/// value differs.
	/// </summary>
	public void SetMessage(string message)
	{
		if (message == null)
			message = string.Empty;

		if (Message != message)
			Message = message;
	}

	#endregion


    #region Properties - Public

    /// <summary>
    /// The color properties are computed rather than bindable, so their change notifications are
    /// raised by name here to make bindings re-read them.
    /// </summary>
    private static void OnTypeChanged(BindableObject bindable, object oldValue, object newValue)
    {
		if (bindable is not NotificationPopup popup)
			throw new ArgumentNullException(nameof(bindable), "Type needs to be NotificationPopup type!");

		popup.OnPropertyChanged(nameof(NotificationBackgroundColor));
		popup.OnPropertyChanged(nameof(NotificationColor));
	}

	public NotificationPopupType Type
	{
		get { return (NotificationPopupType)GetValue(TypeProperty); }
        set { SetValue(TypeProperty, value); }
    }    

	#endregion


    #region Methods

	public void SetType(NotificationPopupType type)
	{
		if (Type != type)
			Type = type;
	}

    #endregion


    #region Properties

    /// <summary>
    /// Maps Type to a resource key, for example Warn gives "NotificationWarnBackgroundColor". A
    /// value outside the four members, such as a cast integer, throws.
    /// </summary>
    public Microsoft.Maui.Graphics.Color NotificationBackgroundColor
	{
		get
		{
			switch(Type)
			{
                case NotificationPopupType.Success:
					return DCApplication.Instance.GetColorResource("NotificationSuccessBackgroundColor");
                case NotificationPopupType.Error:
					return DCApplication.Instance.GetColorResource("NotificationErrorBackgroundColor");
                case NotificationPopupType.Warn:
					return DCApplication.Instance.GetColorResource("NotificationWarnBackgroundColor");
                case NotificationPopupType.Info:
					return DCApplication.Instance.GetColorResource("NotificationInfoBackgroundColor");
				default:
					throw new NotImplementedException();
            }
		}
    }


	/// <summary>
	/// Uses the same mapping as the background, but with the text color keys, for example Error
	/// gives "NotificationErrorTextColor".
	/// </summary>
	public Microsoft.Maui.Graphics.Color NotificationColor
    {
		get
		{
			switch (Type)
			{
				case NotificationPopupType.Success:
					return DCApplication.Instance.GetColorResource("NotificationSuccessTextColor");
				case NotificationPopupType.Error:
					return DCApplication.Instance.GetColorResource("NotificationErrorTextColor");
				case NotificationPopupType.Warn:
					return DCApplication.Instance.GetColorResource("NotificationWarnTextColor");
				case NotificationPopupType.Info:
					return DCApplication.Instance.GetColorResource("NotificationInfoTextColor");
				default:
					throw new NotImplementedException();
			}
		}
	}

	#endregion	

	#region Events - Handlers

	/// <summary>
	/// Stays true while a close is being awaited.
	/// </summary>
	private bool _CloseLock = false;

	/// <summary>
	/// A second close event that arrives during the await returns early, and the flag clears only
	/// after the pop completes.
	/// </summary>
	private async void OnClose(object sender, EventArgs e)
	{
		if (_CloseLock)
			return;

		_CloseLock = true;

		await MopupService.Instance.PopAsyncSecure(true);

		_CloseLock = false;
	}
    #endregion
}
