/*
 * Collects a five-part serial number and, unless the page is in add-on mode, a driving school
 * code, then submits them for registration. The serial setters cap the first box at four
 * characters, spread a pasted dashed serial across all boxes, move keyboard focus between the
 * Entry controls and refresh CanSubmit. OnSubmitClicked sends a RegisterAccount request and maps
 * its status to a localized error or a next step. In add-on mode, success re-logs in with the
 * session's stored credentials and resets navigation to the main page. Otherwise it opens the
 * account details page with the shared RegisterAccountData, whose Submit later creates the account
 * and logs in.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Services;
using Command = Microsoft.Maui.Controls.Command;

namespace FenvaTix.App.Base.Views.Login
{
	public abstract class RegisterPageBase : ContentPage
	{
		/// <summary>
		/// Set while a submit is in progress so repeated taps are ignored; every path that finishes
		/// the command clears it again.
		/// </summary>
		private bool _ClickLock = false;

		/// <summary>
		/// Shared with the account details page opened after a successful check, so serial number,
		/// code and add-on flag carry over to Submit.
		/// </summary>
		protected readonly RegisterAccountData _registerAccountData;
		
		/// <summary>
		/// isAddOn decides whether a driving school code is required, through HasDrivingSchoolCode.
		/// </summary>
		public RegisterPageBase(bool isAddOn = false)
		{
			_registerAccountData = new RegisterAccountData() { IsAddOn = isAddOn };
		}

		/// <summary>
		/// String table keys that subclasses can override to show different error texts for
		/// statuses "1"/"2", "4" and "5".
		/// </summary>
		public virtual string ErrorSerialNumberKey => "DC3_Register_Error_SerialNumber";

		public virtual string ErrorSerialNumberUsedKey => "DC3_Register_Error_SerialNumberUsed";

		public virtual string ErrorSerialNumberAppKey => "DC3_Register_Error_App";

		/// <summary>
		/// Subclasses supply the Entry controls so the serial setters can move focus between them
		/// as boxes fill or empty.
		/// </summary>
		public abstract Entry SerialNumber1Entry { get; }
		public abstract Entry SerialNumber2Entry { get; }
		public abstract Entry SerialNumber3Entry { get; }
		public abstract Entry SerialNumber4Entry { get; }
		public abstract Entry SerialNumber5Entry { get; }

		
		/// <summary>
		/// Exact length the driving school code must have before CanSubmit turns true.
		/// </summary>
		public virtual int DrivingSchoolCodeLength => 9;

		public abstract Entry DrivingSchoolCodeEntry { get; }
		
		public bool HasDrivingSchoolCode => !_registerAccountData.IsAddOn;

		
		/// <summary>
		/// Boxes one to four need exactly four characters each and box five at least one; for
		/// example "AB12","CD34","EF56","GH78","9" with no code passes in add-on mode, but outside
		/// it also needs a nine-character code by default.
		/// </summary>
		public bool CanSubmit => SerialNumber1?.Length == 4 && SerialNumber2?.Length == 4 && SerialNumber3?.Length == 4 && SerialNumber4?.Length == 4 && SerialNumber5?.Length > 0 && (!HasDrivingSchoolCode || DrivingSchoolCode?.Length == DrivingSchoolCodeLength);

		public Command OnSubmitClicked => new Command(async () =>
		{
			if (_ClickLock)
				return;

			_ClickLock = true;

			// A loading popup is shown first; each path that continues on this page pops it again
			// before showing an error or moving on.
			await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

			var errorMsg = string.Empty;

			try
			{
				// Joins the boxes with dashes, strips spaces and uppercases, so "ab12","cd 34"
				// begins "AB12-CD34-".
				_registerAccountData.SerialNumber = $"{SerialNumber1}-{SerialNumber2}-{SerialNumber3}-{SerialNumber4}-{SerialNumber5}".Replace(" ", string.Empty).ToUpper();
				_registerAccountData.DrivingSchoolCode = DrivingSchoolCode?.Trim().ToUpper();

				var response = await new RequestManager().RegisterAccount(new RegisterRequest
				{
					SerialNumber = _registerAccountData.SerialNumber,
					DrivingSchoolCode = _registerAccountData.DrivingSchoolCode,
					IsAddOn = _registerAccountData.IsAddOn
				});

				// Status "2" counts as a serial number error only in add-on mode; outside it falls
				// through to the generic error at the end.
				if (response?.Status == "1" || _registerAccountData.IsAddOn && response?.Status == "2")
				{
					errorMsg = StringTableManager.Instance.GetText(ErrorSerialNumberKey);
				}
				else if (response?.Status == "3")
				{
					errorMsg = StringTableManager.Instance.GetText("DC3_Register_Error_DrivingSchoolCode");
				}
				else if (response?.Status == "4")
				{
					errorMsg = StringTableManager.Instance.GetText(ErrorSerialNumberUsedKey);
				}
				else if (response?.Status == "5")
				{
					errorMsg = StringTableManager.Instance.GetText(ErrorSerialNumberAppKey);
				}
				else if (response?.Status == "0")
				{
					if (_registerAccountData.IsAddOn)
					{
						// The add-on is registered to the signed-in account, so a fresh login with
						// the session's stored email, password and token is made to get a new
						// session.
						var loginResponse = await new RequestManager().Login(new LoginRequest() { Email = SessionData.Instance.Data?.Credentials?.Email, Password = SessionData.Instance.Data?.Credentials?.Password, Token = SessionData.Instance.Data?.Credentials?.Token });

						if (loginResponse?.Status == "100")
						{
							// Closes all popups, including the loading one, and every modal page
							// before the main page is placed at the root.
							if (MopupService.Instance.PopupStack.Count > 0)
								await MopupService.Instance.PopAllAsync();

							while (DCApplication.Instance.MainPage?.Navigation.ModalStack.Count > 0)
								await DCApplication.Instance.MainPage.Navigation.PopModalAsyncSecure();

							SessionData.Instance.CreateNewSession(loginResponse.SessionId);

							await RequestHelper.Instance.LoadStartupData();

							// Puts a new main page underneath the first page of the stack, then
							// pops to the root without animation so the registration pages
							// disappear.
							DCApplication.Instance.MainPage?.Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), DCApplication.Instance.MainPage.Navigation.NavigationStack.First());
							await DCApplication.Instance.MainPage.Navigation.PopToRootAsync(false);

							_ClickLock = false;

							return;
						}
						else
						{
							errorMsg = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), "Re-authentication Failed: " + (loginResponse?.Error ?? loginResponse?.Status ?? string.Empty));
						}
					}
					else
					{
						// Removes the loading popup and hands the shared data to the account
						// details page, where Submit finishes registration.
						await MopupService.Instance.PopAsyncSecure();
						await Navigation.PushAsync(DCApplication.Instance.GetRegisterAccountPage(_registerAccountData));

						_ClickLock = false;

						return;
					}
				}
				else
				{
					errorMsg = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), response?.Error ?? response?.Status ?? string.Empty);
				}
			}
			catch (Exception ex)
			{
				// Any exception from the request or navigation becomes the generic error text
				// carrying the exception message.
				errorMsg = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), ex.Message);
			}

			// Reached by every error path; removes the loading popup before the error notification
			// is pushed.
			await MopupService.Instance.PopAsyncSecure();

			if (!string.IsNullOrEmpty(errorMsg))
			{
				await MopupService.Instance.PushAsync(new NotificationPopup { Type = NotificationPopup.NotificationPopupType.Error, Message = errorMsg });

				_ClickLock = false;
			}
			else
			{
				_ClickLock = false;
			}
		});

		private string _SerialNumber1;
		public string SerialNumber1
		{
			get => _SerialNumber1;
			set
			{
				// Handles a pasted full serial: "ABCD-EFGH-IJKL-MNOP-Q" splits into five parts,
				// which are assigned through each setter so focus and change notifications still
				// run.
				if (value.Length > 4 && value.Contains('-'))
				{
					var split = value.Trim().Split('-');

					if (split.Length >= 5)
					{
						SerialNumber1 = split[0];
						SerialNumber2 = split[1];
						SerialNumber3 = split[2];
						SerialNumber4 = split[3];
						SerialNumber5 = split[4];
						return;
					}
				}

				// Longer input without enough dashes is cut to its first four characters.
				if (value.Length > 4)
				{
					value = value.Substring(0, 4);
				}
				
				_SerialNumber1 = value;
				
				// A full first box moves focus to the second.
				if (value.Length == 4)
					SerialNumber2Entry.Focus();
				
				OnPropertyChanged(nameof(SerialNumber1));
				OnPropertyChanged(nameof(CanSubmit));
			}
		}
		
		private string _SerialNumber2;
		public string SerialNumber2
		{
			get => _SerialNumber2;
			set
			{
				_SerialNumber2 = value;
				
				// Clearing a box moves focus back to the previous one and filling it to four
				// characters moves focus forward.
				if (value.Length == 0)
					SerialNumber1Entry.Focus();
				else if (value.Length == 4)
					SerialNumber3Entry.Focus();
				
				OnPropertyChanged(nameof(SerialNumber2));
				OnPropertyChanged(nameof(CanSubmit));
			}
		}
		
		private string _SerialNumber3;
		public string SerialNumber3
		{
			get => _SerialNumber3;
			set
			{
				_SerialNumber3 = value;
				
				if (value.Length == 0)
					SerialNumber2Entry.Focus();
				else if (value.Length == 4)
					SerialNumber4Entry.Focus();
				
				OnPropertyChanged(nameof(SerialNumber3));
				OnPropertyChanged(nameof(CanSubmit));
			}
		}
		
		private string _SerialNumber4;
		public string SerialNumber4
		{
			get => _SerialNumber4;
			set
			{
				_SerialNumber4 = value;
				
				if (value.Length == 0)
					SerialNumber3Entry.Focus();
				else if (value.Length == 4)
					SerialNumber5Entry.Focus();
				
				OnPropertyChanged(nameof(SerialNumber4));
				OnPropertyChanged(nameof(CanSubmit));
			}
		}
		
		private string _SerialNumber5;
		public string SerialNumber5
		{
			get => _SerialNumber5;
			set
			{
				_SerialNumber5 = value;
				
				// The fifth box has no length cap; reaching four characters moves focus to the
				// driving school code entry.
				if (value.Length == 0)
					SerialNumber4Entry.Focus();
				else if (value.Length == 4)
					DrivingSchoolCodeEntry.Focus();
				
				OnPropertyChanged(nameof(SerialNumber5));
				OnPropertyChanged(nameof(CanSubmit));
			}
		}
		
		private string _DrivingSchoolCode;
		public string DrivingSchoolCode
		{
			get => _DrivingSchoolCode;
			set
			{
				// Only raises notifications; trimming and uppercasing happen at submit time.
				_DrivingSchoolCode = value;
				
				OnPropertyChanged(nameof(DrivingSchoolCode));
				OnPropertyChanged(nameof(CanSubmit));
			}
		}
		
		/// <summary>
		/// Holds registration input across pages: serial data from this page plus the personal
		/// details and consents gathered on the account details page.
		/// </summary>
		public class RegisterAccountData
		{
			public bool IsAddOn { get; set; }
			public string SerialNumber { get; set; }
			public string DrivingSchoolCode { get; set; }
			public string FirstName { get; set; }
			public string LastName { get; set; }
			public string Email { get; set; }
			public string Password { get; set; }
			public string ConfirmPassword { get; set; }
			public bool ShowPassword { get; set; }
			public bool TermsAccepted { get; set; }
			public bool PrivacyPolicyAccepted { get; set; }

			/// <summary>
			/// Creates the account, signs in with the new email and password, loads startup data
			/// and makes the main page root. Returns false after showing an error popup if the
			/// passwords differ, or if creation or login fails.
			/// </summary>
			public async Task<bool> Submit()
			{
				// Checked before the loading popup is pushed, so this early return has no popup to
				// remove.
				if (Password != ConfirmPassword)
				{
					await MopupService.Instance.PushAsync(new NotificationPopup { Type = NotificationPopup.NotificationPopupType.Error, Message = StringTableManager.Instance.GetText("DC3_Register_Error_PasswordsDontMatch") });
					return false;
				}

				await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

				var errorMsg = string.Empty;

				try
				{
					var response = await new RequestManager().CreateAccount(new CreateAccountRequest()
					{
						SerialNumber = SerialNumber,
						DrivingSchoolCode = DrivingSchoolCode,
						FirstName = FirstName,
						LastName = LastName,
						Email = Email,
						Password = Password
					});

					// Any status other than "0" is an error; the Error text picks a specific
					// message for an existing login or an invalid email, else the generic one.
					if (response?.Status != "0")
					{
						if (response?.Error == "LoginExists")
						{
							errorMsg = StringTableManager.Instance.GetText("DC3_Register_Error_EmailExists");
						}
						else if (response?.Error == "EmailAddressNotValid")
						{
							errorMsg = StringTableManager.Instance.GetText("DC3_Register_Error_Email");
						}
						else
						{
							errorMsg = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), response?.Error ?? string.Empty);
						}
					}
				}
				catch (Exception ex)
				{
					errorMsg = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), ex.Message);
				}

				LoginResponse loginResponse = null;

				// Login runs only when account creation raised no error, using the email and
				// password just registered.
				if (string.IsNullOrEmpty(errorMsg))
				{
					try
					{
						loginResponse = await new RequestManager().Login(new LoginRequest() { Email = Email, Password = Password });

						if (loginResponse?.Status != "100")
						{
							errorMsg = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), "LoginError: " + loginResponse?.Status);
						}
					}
					catch (Exception ex)
					{
						errorMsg = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), "LoginError: " + ex.Message);
					}
				}

				if (!string.IsNullOrEmpty(errorMsg))
				{
					await MopupService.Instance.PopAsyncSecure();
					await MopupService.Instance.PushAsync(new NotificationPopup { Type = NotificationPopup.NotificationPopupType.Error, Message = errorMsg });

					return false;
				}

				// Reached only when login returned status "100", so loginResponse is set here.
				SessionData.Instance.CreateNewSession(loginResponse.SessionId);

				try
				{
					// A failure while loading startup data is logged and ignored; navigation to
					// the main page still happens.
					await RequestHelper.Instance.LoadStartupData();
				}
				catch (Exception ex)
				{
					LogManager.Log("AppLinkOpened LoadStartupData Exception: " + ex.Message);
				}

				// Clears any popups and modal pages, then makes a new main page the navigation
				// root, the same sequence as the add-on path of OnSubmitClicked.
				if (MopupService.Instance.PopupStack.Count > 0)
					await MopupService.Instance.PopAllAsync();
				
				while (DCApplication.Instance.MainPage?.Navigation.ModalStack.Count > 0)
					await DCApplication.Instance.MainPage.Navigation.PopModalAsyncSecure();
				
				DCApplication.Instance.MainPage?.Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), DCApplication.Instance.MainPage.Navigation.NavigationStack.First());
				await DCApplication.Instance.MainPage.Navigation.PopToRootAsync(false);

				return true;
			}
		}
	}
}
