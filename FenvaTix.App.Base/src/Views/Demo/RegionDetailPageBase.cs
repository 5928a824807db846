/*
 * Lists a demo account's regions, keeps at most one selected, and on submit sends the chosen
 * region and then logs in with the account's stored credentials. The tap command or SelectRegion
 * clears the old selection, marks the tapped region and re-raises IsSubmitEnabled so the submit
 * button can turn on. Submit shows a loading popup, runs the region request and then the login,
 * and turns any failure into one error popup. On success it starts a session, loads startup data
 * and makes the main page the navigation root, optionally after a driving-school sheet.
 */
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Demo;
using Mopups.Services;
using System.Collections.Generic;
using System.Linq;
using DemoRegion = FenvaTix.Base.Student.Session.Demo.DemoRegion;

namespace FenvaTix.App.Base.Views.Demo
{
    public class RegionDetailPageBase : ContentPage
    {
        #region Private Fields
        /// <summary>
        /// Supplies the region list and the user, password and token used by both requests and by
        /// the new session.
        /// </summary>
        private DemoAccount DemoAccount;

        // ui bool to prevent Submit button spam
        private bool _Lock = false;
        #endregion

        #region Public Properties
        /// <summary>
        /// All available Regions to list
        /// </summary>
        public List<DemoRegion> Regions => DemoAccount.Regions;
        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        public RegionDetailPageBase(DemoAccount demoAccount)
        {
            DemoAccount = demoAccount;
        }

        public bool IsSubmitEnabled
        {
            get
            {
                // A null list disables submit instead of throwing.
                if (Regions == null) return false;
                // This is worked out on each read, so the UI only sees a change after
                // OnPropertyChanged is raised for it.
                return Regions.Any(x => x.IsSelected);
            }
        }

        /// <summary>
        /// A new Command is built on each read of this property. If A is selected and B is tapped,
        /// A is cleared first and B is set, so submit stays enabled.
        /// </summary>
        public Command OnRegionTapped => new Command<DemoRegion>(region =>
        {
            var selectedRegion = Regions?.FirstOrDefault(x => x.IsSelected);
            if (selectedRegion != null) selectedRegion.IsSelected = false;
            region.IsSelected = true;
            OnPropertyChanged(nameof(IsSubmitEnabled));
        });

        #region Navigation Bar / Back Button

        /// <summary>
        /// event handler for submit region button
        /// </summary>
        public Command OnSubmitClicked => new(async () =>
        {
            // Drops repeated taps while a submit is running; every exit below that returns resets
            // the flag.
            if (_Lock) return;
            _Lock = true;

            // Both the error path and the success path pop this popup before showing anything
            // else.
            await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

            string error = null;

            LoginResponse loginResponse = null;
            try
            {
                // Uses the first selected region, which exists because submit is only enabled once
                // a region is selected.
                var response = await new RequestManager().SetDemoAccountRegion(new SetDemoAccountRegionRequest
                {
                    User = DemoAccount.User,
                    Password = DemoAccount.Password,
                    Token = DemoAccount.Token,
                    RegionId = Regions.First(x => x.IsSelected).Id
                });

                // Only status "100" goes on to the login; any other status is put into the error
                // text.
                if (response.Status == "100")
                {
                    loginResponse = await new RequestManager().Login(new LoginRequest
                    {
                        Email = DemoAccount.User,
                        Password = DemoAccount.Password,
                        Token = DemoAccount.Token
                    });

                    // A null login response gives an empty status after "LoginError: ".
                    if (loginResponse == null || loginResponse.Status != "100")
                    {
                        error = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"),
                            $"LoginError: {loginResponse?.Status}");
                    }
                }
                else
                {
                    error = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), response.Status);
                }
            }
            catch (Exception exception)
            {
                // An exception from either request ends up in the same error popup as a bad
                // status.
                error = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), exception.Message);
            }

            if (!string.IsNullOrEmpty(error))
            {
                await MopupService.Instance.PopAsyncSecure();
                await MopupService.Instance.PushAsync(new NotificationPopup
                {
                    Type = NotificationPopup.NotificationPopupType.Error,
                    Message = error
                });
                // Releases the lock so the user can try again after the error.
                _Lock = false;
                return;
            }

            // loginResponse is non-null here, because every path that leaves it null also sets
            // error.
            SessionData.Instance.CreateNewSession(loginResponse.SessionId, DemoAccount.User, DemoAccount.Password, DemoAccount.Token, true);

            // load startup data
            await RequestHelper.Instance.LoadStartupData();

            // remove loading indicator
            await MopupService.Instance.PopAsyncSecure();

            // The config flag decides whether navigation waits for the sheet's callback or runs at
            // once.
            if (ConfigManager.Instance.DemoAskForDrivingSchoolName)
            {
                // show "pick your driving school" sheet
                await MopupService.Instance.PushAsync(new DemoSchoolSheet(async () =>
                {
                    // Putting the main page before the current root and then popping to root
                    // leaves the main page as the only page on the stack.
                    Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), Navigation.NavigationStack.First());
                    await Navigation.PopToRootAsync(false);
                }));
            }
            else
            {
                Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), Navigation.NavigationStack.First());
                await Navigation.PopToRootAsync(false);
            }
            // In the sheet branch the lock is released once the sheet is pushed, before its
            // callback runs.
            _Lock = false;
        });
        #endregion

        #region Private Events
        /// <summary>
        /// event handler for "OnBackButtonPressed"
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // prevent popup from closing
            if (MopupService.Instance.PopupStack.Count > 0) return true; // means cancel back button press

            // close this page
            return false; // allow back button press
        }


        #endregion
        #region Private Methods
        /// <summary>
        /// event handler for tapped regions
        /// </summary>
        private void SelectRegion(DemoRegion region)
        {
            // reset region select state
            var selectedRegion = Regions?.FirstOrDefault(x => x.IsSelected);
            // Same reset-then-select steps as OnRegionTapped.
            if (selectedRegion != null) selectedRegion.IsSelected = false;

            // set new selected session and inform ui
            region.IsSelected = true;
            OnPropertyChanged(nameof(IsSubmitEnabled));
        }
        #endregion
    }
}
