/*
 * Backs a MAUI profile page: read-only properties expose the session's user data and configuration
 * flags for binding, and commands push the region, language, lessons, legal, rate and register
 * pages. A single click-lock flag is shared by all navigation commands. Logout runs through a
 * confirmation popup, deletes every file in the app data directory, signs out locally even if the
 * server call fails, and rebuilds the navigation stack with the login page as root. The
 * push-notification preference lives in the session's local data and is kept in step with the OS
 * permission and the OneSignal subscription.
 */
namespace FenvaTix.App.Base.Views.Profile;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Managers;
using FenvaTix.App.Base.Views.BasicTasks;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Mopups.Pages;
using Mopups.Services;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Notifications;
using Command = Microsoft.Maui.Controls.Command;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using DataCache = FenvaTix.App.Base.Managers.DataCache;
using RequestHelper = FenvaTix.App.Base.Managers.RequestHelper;

#pragma warning disable CS0169
#pragma warning disable IDE0051

public class ProfilePageBase : ContentPage
{
    /// <summary>
    /// Shared by every command below: set before an await and cleared after it, so a second tap
    /// while a navigation or popup push is still running is ignored instead of stacking a duplicate
    /// page.
    /// </summary>
    private bool _ClickLock;

    public ProfilePageBase()
    {
        // Runs on construction so a switch bound to PushNotificationsEnabled starts from a value
        // that matches the OS permission.
        ResetNotificationsSettingIfDisabledOutsideOfApp();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // RegionTitle and Version are computed on each read, so raising change notifications makes
        // bindings refresh them when the page reappears, for example after returning from the
        // region page.
        OnPropertyChanged(nameof(RegionTitle));
        OnPropertyChanged(nameof(Version));
    }
    
    private SessionData SessionData => SessionData.Instance;

    public string StudentPhoto => SessionData.StartupData?.User?.PhotoUrl;
    public bool HasPhoto => !string.IsNullOrEmpty(StudentPhoto);
    
    /// <summary>
    /// With no user the two null parts concatenate to a single space (" "), not null or empty.
    /// </summary>
    public string StudentName => SessionData.StartupData?.User?.FirstName + " "
                                 + SessionData.StartupData?.User?.LastName;

    public string StudentEmailAddress => SessionData.StartupData?.User?.EmailAddress;

    public bool HasStudentEmailAddress => !string.IsNullOrEmpty(StudentEmailAddress);
    
    public string RegionTitle => StringTableManager.Instance.GetText(AppConfigManager.Instance.ProfileRegionKey);

    public bool HasLanguages => SessionData?.StartupData?.Settings?.HasForeignLanguages == true;

    public bool SupportsPushNotifications => DCApplication.Instance.SupportsPushNotifications;

    public bool HasTerms => ConfigManager.Instance.ProfileHasTerms;

    public bool HasPrivacyPolicy => ConfigManager.Instance.ProfileHasPrivacyPolicy;

    public string Version => string.Format(StringTableManager.Instance.GetText("DC3_Profile_Version"),
        AppInfo.VersionString);
    
    public bool HasLessons => SessionData.HasLessons;
    
    /// <summary>
    /// Only a user whose DemoMode is exactly DemoAccount sees the register entry. A null mode counts
    /// as not demo.
    /// </summary>
    public bool HasRegister => SessionData.StartupData?.User?.DemoMode is not null
                               && SessionData.StartupData?.User?.DemoMode == DemoMode.DemoAccount;

    /// <summary>
    /// Each read of these expression-bodied properties builds a new Command instance.
    /// </summary>
    public Command OnRegionClicked => new(async() =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnRegionClicked" } });
            // The lock is released once PushAsync completes, which is after the new page is
            // pushed, not when it is closed.
            await Navigation.PushAsync(DCApplication.Instance.GetRegionPage(false));
            _ClickLock = false;    
        }
    });

    public Command OnLanguageClicked => new(async() =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnLanguageClicked" } });
            await Navigation.PushAsync(new LanguagePage(false));
            _ClickLock = false;    
        }
    });

    public Command OnLessonsClicked => new(async() =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnLessonsClicked" } });
            await Navigation.PushAsync(new LessonsPage());
            _ClickLock = false;    
        }
    });

    public Command OnLegalClicked => new(async() =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnLegalClicked" } });
            await Navigation.PushAsync(new TextPage(TextPage.PageType.Legal));
            _ClickLock = false;    
        }
    });

    public Command OnTermsClicked => new(async() =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnTermsClicked" } });
            await Navigation.PushAsync(new TextPage(TextPage.PageType.Terms));
            _ClickLock = false;
        }
    });

    public Command OnPrivacyClicked => new(async() =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnPrivacyClicked" } });
            await Navigation.PushAsync(new TextPage(TextPage.PageType.Privacy));
            _ClickLock = false;    
        }
    });

    public Command OnRateClicked => new(async () =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnRateClicked" } });
            await Navigation.PushAsync(new RatePage());
            _ClickLock = false;    
        }
    });

    public Command OnDeleteAccountClicked => new(() =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            _ClickLock = false;                
        }
    });

    public Command OnRegisterClicked => new(async () =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            await Navigation.PushModalAsync(DCApplication.Instance.GetRegisterPage(true));
            _ClickLock = false;    
        }
    });

    public Command OnLogoutClicked => new(async () =>
    {
        // The lock check happens before the message box is built, but the lock is set only around
        // showing the popup; the confirm action itself runs later without it.
        if (!_ClickLock)
        {
            // ask the user to delete videos
            var messageBox = new MessageBox
            {
                Title = StringTableManager.Instance.GetText("DC3_Profile_Logout"),
                Message = StringTableManager.Instance.GetText("DC3_Profile_Logout_Message"),
                Buttons = new List<MessageBox.Button>
                {
                    new()
                    {
                        Title = StringTableManager.Instance.GetText("DC3_Profile_Logout_Delete"),
                        IsPrimary = true,
                        Action = async () =>
                        {
                            Analytics.TrackEvent("ProfilePage", new Dictionary<string, string> { { "Status", "OnLogoutClicked" } });
                            // Files are deleted before the logout request, so the local content is
                            // gone even if the rest of the logout fails.
                            DeleteVideos();
                            await Logout();
                        },
                    },
                    new()
                    {
                        Title = StringTableManager.Instance.GetText("DC3_Common_Cancel"),
                    },
                }
            };
            
            _ClickLock = true;
            await MopupService.Instance.PushAsync(messageBox);
            _ClickLock = false;   
        }
    });

    private void DeleteVideos()
    {
        // Only files directly in AppDataDirectory are listed; subdirectories are not descended
        // into. A file that cannot be deleted is skipped and the loop continues.
        var files = Directory.GetFiles(FileSystem.AppDataDirectory);
        foreach (var file in files)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception e)
            {
            }   
        }
    }
    
    private async Task Logout()
    {
        // The loading popup stays up across the server and local logout steps and is removed by
        // PopAsyncSecure below.
        await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());
        try
        {
            // Any exception from the server logout is swallowed so that the local session is still
            // cleared.
            await new RequestManager().Logout();
        }
        catch (Exception e)
        {
        }
        RequestHelper.Logout();
        SessionData.Abandon();
        await MopupService.Instance.PopAsyncSecure();
        // Putting the login page beneath the current root and then popping to root leaves the
        // login page as the only page on the stack.
        Navigation.InsertPageBefore(DCApplication.Instance.GetLoginPage(),
            Navigation.NavigationStack.First());
        await Navigation.PopToRootAsync(false);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back press while any popup is open, so the page
        // under the popup is not popped.
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            return true;
        }

        return base.OnBackButtonPressed();
    }
    
    public void ResetNotificationsSettingIfDisabledOutsideOfApp()
    {
        // Only a stored true counts; null or false skips the check. If the user revoked permission
        // in system settings, the stored flag is cleared.
        if (SessionData.Data.PushNotificationsEnabled == true
            && OneSignal.Notifications.PermissionNative() != NotificationPermission.Authorized)
        {
            SessionData.Data.PushNotificationsEnabled = false;
            // Wait blocks until the cache write finishes, because a constructor cannot await.
            DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Data).Wait();
        }
    }
    
    /// <summary>
    /// Switching on opts the OneSignal subscription in, first requesting permission when it is not
    /// already authorized. Switching off only opts out and leaves the stored flag to the property
    /// setter.
    /// </summary>
    public async Task ToggleNotifications(bool status)
    {
        if (status)
        {
            if (OneSignal.Notifications.PermissionNative() == NotificationPermission.Authorized)
            {
                OneSignal.User.PushSubscription.OptIn();
            }
            else
            {
                // On denial the flag is reset through the property setter, which persists the
                // change and notifies bindings so a bound switch flips back off.
                var hasPermission = await OneSignal.Notifications.RequestPermissionAsync(true);
                if (hasPermission)
                {
                    OneSignal.User.PushSubscription.OptIn();
                }
                else
                {
                    PushNotificationsEnabled = false;
                }
            }
        }
        else
        {
            OneSignal.User.PushSubscription.OptOut();
        }
    }

    public bool PushNotificationsEnabled
    {
        // The stored value is nullable; a null reads as false.
        get => SessionData.Data.PushNotificationsEnabled == true;
        set
        {
            // The setter stores, notifies and then persists synchronously, so each assignment
            // writes the whole local data to the cache.
            SessionData.Data.PushNotificationsEnabled = value;
            OnPropertyChanged(nameof(PushNotificationsEnabled));
            DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Data).Wait();
        }
    }
}
