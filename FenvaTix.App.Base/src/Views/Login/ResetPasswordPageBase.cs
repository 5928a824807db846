/*
 * Base page for requesting a password reset email. The user enters an email, and the Submit
 * command sends it with a loading popup shown. On failure it shows an error popup and keeps the
 * input visible. On success it swaps the input for a success message built from the localized
 * SentDetailTextKey text. State changes reach bindings through explicit OnPropertyChanged calls.
 */
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Helpers;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using Mopups.Services;

namespace FenvaTix.App.Base.Views.Login
{
    public abstract class ResetPasswordPageBase : ContentPage
    {
        string _Email;
        /// <summary>
        /// Set while a submit is running so that repeated taps are ignored.
        /// </summary>
        bool _ClickLock;

        public bool ShowInput { get; set; }

        public ResetPasswordPageBase(string email)
        {
            ShowInput = true;
            Email = email;
        }

        public bool ShowSuccess { get; set; }

        public FormattedString SentDetailText { get; set; }

        /// <summary>
        /// Subclasses can override this to use their own localized success text.
        /// </summary>
        public virtual string SentDetailTextKey { get { return "DC3_ResetPassword_Sent_Detail"; } }

        public string Email
        {
            get { return _Email; }
            set
            {
                _Email = value;
                OnPropertyChanged(nameof(Email));
                // CanSubmit is derived from Email, so bindings must also be told that it changed.
                OnPropertyChanged(nameof(CanSubmit));
            }
        }

        public bool CanSubmit
        {
            get { return !string.IsNullOrEmpty(Email); }
        }

        public Command Submit
        {
            get
            {
                // The getter builds a new Command on each access, so all running submissions share
                // the one _ClickLock field.
                return new Command(async () =>
                {
                    if (_ClickLock)
                    {
                        return;
                    }
                    _ClickLock = true;

                    await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

                    var error = string.Empty;
                    try
                    {
                        var response = await new RequestManager().ResetPassword(new ResetPasswordRequest { Email = Email });

                        // Only a status of "1" counts as success; a null response also falls into
                        // the error path.
                        if (response?.Status != "1")
                        {
                            if (response?.Error == "fsmResetPasswordEMailNotValid")
                            {
                                error = StringTableManager.Instance.GetText("DC3_ResetPassword_Error_Invalid");
                            }
                            else
                            {
                                // When the response is null, response?.Error is null and
                                // string.Format inserts an empty string.
                                error = string.Format(StringTableManager.Instance.GetText("DC3_ResetPassword_Error"), response?.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        error = string.Format(StringTableManager.Instance.GetText("DC3_ResetPassword_Error"), ex.Message);
                    }

                    // Removes the loading popup pushed above, on both the success and error paths,
                    // before any notification is shown.
                    await MopupService.Instance.PopAsyncSecure();

                    if (!string.IsNullOrEmpty(error))
                    {
                        await MopupService.Instance.PushAsync(new NotificationPopup { Type = NotificationPopup.NotificationPopupType.Error, Message = error });
                        // Unlocking here lets the user correct the email and submit again.
                        _ClickLock = false;
                        return;
                    }


                    SentDetailText = TextUtil.GetFormattedStringFromText(string.Format(StringTableManager.Instance.GetText(SentDetailTextKey), Email));
                    ShowInput = false;
                    ShowSuccess = true;
                    // These three are plain auto-properties, so bindings only update through these
                    // explicit notifications.
                    OnPropertyChanged(nameof(SentDetailText));
                    OnPropertyChanged(nameof(ShowInput));
                    OnPropertyChanged(nameof(ShowSuccess));

                    _ClickLock = false;
                });
            }
        }
    }
}
