/*
 * Lets the user pick regions to download for offline use, or continue online, before the app's
 * main page opens. Init either fetches the region list from the server into a list owned by
 * DownloadManager, or rebinds that list if a download is already running. The bound properties
 * derive titles, visibility and button state from the download state, the selection and the
 * remaining bytes. Both commands go through SetRegions, which posts the selection, reloads startup
 * data and clears the region-selection flag. The download path then queues the unfinished items,
 * while the online path opens the main page at once. Each Init must be paired with
 * OnPageUnloadedHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FenvaTix.App.Base.Controls;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Helpers;
using FenvaTix.App.Base.Managers;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Profile;
using FenvaTix.Base.Student.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.Maui.ApplicationModel;
using Mopups.Services;
using AvailableRegion = FenvaTix.Base.Student.Session.Profile.AvailableRegion;
using DataCache = FenvaTix.App.Base.Managers.DataCache;
using RequestHelper = FenvaTix.App.Base.Managers.RequestHelper;

namespace FenvaTix.App.Base.Views.Profile;

public abstract class RegionPageBase : ContentPage
{
    /// <summary>
    /// When isLogin is true, the title text is shown and the navigation bar is hidden. The download
    /// button also stays visible during a download, and going online needs no change in the
    /// selection.
    /// </summary>
    public RegionPageBase(bool isLogin = true)
    {
        _IsLogin = isLogin;
    }

    /// <summary>
    /// Supplied by the subclass; its items source is bound to AvailableRegions here.
    /// </summary>
    public abstract VerticalStackLayout RegionsList { get; }

    /// <summary>
    /// Clears and reloads the shared list only when no download runs; otherwise it keeps the
    /// running download's list so its entries stay visible. The event handler is added on every
    /// call, so each call must be matched by OnPageUnloadedHandler or updates arrive twice.
    /// </summary>
    public void Init()
    {
        if (!_IsDownloading)
        {
            AvailableRegions.Clear();
            // Not awaited; LoadAvailableRegions catches its own failures.
            Task.Run(LoadAvailableRegions);
        }
        else
        {
            BindableLayout.SetItemsSource(RegionsList, AvailableRegions);
        }

        DownloadManager.Instance.DownloadProgressUpdated += DownloadProgressUpdated;
    }

    public void OnPageUnloadedHandler()
    {
        DownloadManager.Instance.DownloadProgressUpdated -= DownloadProgressUpdated;
    }

    private SessionData SessionData => SessionData.Instance;

    private bool _IsLogin;

    /// <summary>
    /// Read live from DownloadManager, so every property built on it flips once StartDownloads sets
    /// IsDownloading.
    /// </summary>
    private bool _IsDownloading => DownloadManager.Instance.IsDownloading;

    /// <summary>
    /// One guard shared by both commands, so a click on either is ignored while the other is still
    /// running.
    /// </summary>
    bool _Clicked;

    #region Properties

    public string PageTitle => StringTableManager.Instance.GetText(AppConfigManager.Instance.ProfileRegionKey);

    public string TitleText => !_IsDownloading
        ? StringTableManager.Instance.GetText(AppConfigManager.Instance.RegionTitleKey)
        : StringTableManager.Instance.GetText("DC3_Download_Title");

    public string MessageText => !_IsDownloading
        ? StringTableManager.Instance.GetText(AppConfigManager.Instance.RegionMessageKey)
        : StringTableManager.Instance.GetText("DC3_Download_Message");

    public bool HasUseOnlineButton => !_IsDownloading;

    /// <summary>
    /// In the login flow the button stays during a download, titled "Done", so the user can enter
    /// the app; elsewhere it is hidden while downloading.
    /// </summary>
    public bool HasDownloadButton => _IsLogin || !_IsDownloading;

    public bool HasNavigationBar => !_IsLogin;

    public bool HasTitleText => _IsLogin;

    /// <summary>
    /// Needs a selected region and nonzero remaining bytes. If every selected entry is already
    /// fully received, the size is 0 and the button is disabled.
    /// </summary>
    public bool DownloadButtonEnabled => _IsDownloading || (_RegionSelected && _ExpectedDownloadSize > 0);

    /// <summary>
    /// Outside login, going online needs at least one entry whose selection differs from what the
    /// server reported.
    /// </summary>
    public bool UseOnlineButtonEnabled => _RegionSelected && (_IsLogin || _RegionSelectionChanged);

    /// <summary>
    /// Owned by the DownloadManager singleton, so the list outlives this page and is shared by
    /// every instance.
    /// </summary>
    public List<AvailableRegion> AvailableRegions => DownloadManager.Instance.AvailableRegions;

    /// <summary>
    /// Taken once at construction and set true by StartDownloads; OnDownloadClicked uses it to
    /// choose between entering the app and starting downloads.
    /// </summary>
    private bool _IsDownloadStarted = DownloadManager.Instance.IsDownloading;

    private bool _RegionSelectionChanged => AvailableRegions?.Any(x => x.IsSelectionChanged) == true;

    /// <summary>
    /// Only visible Region or TechPackage entries count, so the always-selected BasicTasks entry
    /// does not. Settings that explicitly set AllowLocationChange to false also count as selected;
    /// a missing setting does not.
    /// </summary>
    private bool _RegionSelected =>
        AvailableRegions?.Any(x => x.IsSelected && x.IsVisible && (x.Type == AvailableRegion.AvailableRegionType.Region || x.Type == AvailableRegion.AvailableRegionType.TechPackage))
        == true || SessionData.Instance.StartupData?.Settings?.AllowLocationChange == false;
    
    public string DownloadButtonTitle
    {
        get
        {
            if (_IsDownloading)
            {
                return StringTableManager.Instance.GetText("DC3_Common_Done");
            }
            
            // Zero remaining bytes gives a title without a size.
            if (_ExpectedDownloadSize == 0)
            {
                return StringTableManager.Instance.GetText(AppConfigManager.Instance.ProfileRegionDownloadButtonTitleKey);
            }
            return string.Format(StringTableManager.Instance.GetText(AppConfigManager.Instance.ProfileRegionDownloadButtonSizeTitleKey), FenvaTix.Base.Student.Util.Helpers.GetFormattedSize(_ExpectedDownloadSize));
        }
    }

    public FormattedString StatusText
    {
        get
        {
            // The completed text appears only if this page saw a download start, either at
            // construction or through StartDownloads.
            if (_IsDownloadStarted && DownloadManager.Instance.AllDownloadsCompleted)
            {
                return StringTableManager.Instance.GetText("DC3_Download_Completed");
            }
            else if (_IsDownloading)
            {
                return StringTableManager.Instance.GetText("DC3_Download_Downloading");
            }

            string device = string.Empty;
            // On iOS a fixed device name is used; elsewhere a localized generic term.
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                device = DeviceInfo.Idiom == DeviceIdiom.Tablet ? "iPad" : "iPhone"; // Note - this cannot be localized!
            }
            else
            {
                device = StringTableManager.Instance.GetText("DC3_Region_Storage_Device");
            }
            // The storage text takes the device name and the formatted free disk space.
            return TextUtil.GetFormattedStringFromText(string.Format(StringTableManager.Instance.GetText("DC3_Region_Storage"), device, FenvaTix.Base.Student.Util.Helpers.GetFormattedSize(DownloadManager.Instance.FreeDiskSpace)));
        }
    }
    #endregion

    /// <summary>
    /// Sums the remaining bytes of every selected entry, including BasicTasks and hidden tech
    /// packages. A selected 500 MB region with 200 MB received adds 300 MB.
    /// </summary>
    private long _ExpectedDownloadSize => AvailableRegions?.Where(x => x.IsSelected).Sum(x => x.RemainingFileSize) ?? 0;

    /// <summary>
    /// The loading popup is popped on every path because the catch swallows errors; a failed
    /// request leaves the list empty and is only logged.
    /// </summary>
    private async Task LoadAvailableRegions()
    {
        // Show waiting popup
        await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

        try
        {
            var requestManager = new RequestManager(TimeSpan.FromSeconds(90));
            var regions = await requestManager.GetAvailableRegions();
            // The list is filled off the main thread, and the layout is bound only afterwards on
            // the main thread.
            await Task.Run(() =>
            {
                InitAvailableRegions(regions.AvailableRegions);
            });

            MainThread.BeginInvokeOnMainThread(() =>
            {
                BindableLayout.SetItemsSource(RegionsList, AvailableRegions);
                OnPropertyChanged(nameof(UseOnlineButtonEnabled));
            });
        }
        catch (Exception ex)
        {
            LogManager.Log("LoadAvailableRegions Exception: " + ex.Message);
        }

        // Hide waiting popup
        await MopupService.Instance.PopAsyncSecure();
    }

    private void InitAvailableRegions(List<FenvaTix.Base.Student.Models.ServiceAccess.AvailableRegion> availableRegions)
    {
        // Rebuilds the download items first, so the BytesReceived sums below reflect what is
        // already on the device.
        DownloadManager.Instance.InitDownloadItems();

        var techPackagesCount = availableRegions.Count(x => x.IsTechPackage);
        foreach (var availableRegion in availableRegions)
        {
            var downloadedFileSize = DownloadManager.Instance.DownloadItems.Where(x => x.RegionId == availableRegion.Id && x.ItemType == DownloadManager.DownloadItem.DownloadItemType.Region).Sum(x => x.BytesReceived);
            
            AvailableRegions.Add(new AvailableRegion
            {
                Id = availableRegion.Id,
                Name = availableRegion.Name,
                IsSelected = availableRegion.IsSelected,
                IsPreSelected = availableRegion.IsSelected, // ...to track changes
                IsVisible = !availableRegion.IsTechPackage || techPackagesCount > 1,
                DownloadFileSize = availableRegion.DownloadFileSize,
                RemainingFileSize = Math.Max(availableRegion.DownloadFileSize - downloadedFileSize, 0),
                Type = availableRegion.IsTechPackage ? AvailableRegion.AvailableRegionType.TechPackage : AvailableRegion.AvailableRegionType.Region
            });
        }

        // Basic tasks are always downloaded
        if (SessionData.HasBasicTasks)
        {
            var downloadedFileSize = DownloadManager.Instance.DownloadItems.Where(x => x.ItemType == DownloadManager.DownloadItem.DownloadItemType.BasicTask).Sum(x => x.BytesReceived);
            var fileSize = DownloadManager.Instance.BasicTasksDownloadSize;
            // This entry has no Id; the type filter in SetRegions keeps it out of the request.
            AvailableRegions.Add(new AvailableRegion
            {
                Name = StringTableManager.Instance.GetText("DC3_Start_BasicTasks"),
                IsSelected = true,
                IsPreSelected = true,
                DownloadFileSize = fileSize,
                RemainingFileSize = Math.Max(fileSize - downloadedFileSize, 0),
                Type = AvailableRegion.AvailableRegionType.BasicTasks
            });
        }
    }

    /// <summary>
    /// Called by the subclass when a toggle changes; these three properties depend on the
    /// selection.
    /// </summary>
    public void OnRegionToggledHandler()
    {
        OnPropertyChanged(nameof(DownloadButtonEnabled));
        OnPropertyChanged(nameof(DownloadButtonTitle));
        OnPropertyChanged(nameof(UseOnlineButtonEnabled));
    }

    /// <summary>
    /// Startup data is reloaded only after the regions are stored successfully. On any error, this
    /// pops the caller's loading popup, shows the error and returns false. On success the caller's
    /// popup is still open and the caller must pop it.
    /// </summary>
    private async Task<bool> SetRegions()
    {
        string error = null;

        // Store download preferences
        try
        {
            var requestManager = new RequestManager(TimeSpan.FromSeconds(90));
            var response = await requestManager.SetAvailableRegions(new SetAvailableRegionsRequest
            {
                Regions = AvailableRegions.Where(x => x.IsSelected && (x.Type == AvailableRegion.AvailableRegionType.Region || x.Type == AvailableRegion.AvailableRegionType.TechPackage)).Select(x => x.Id).ToList()
            });

            // Any status other than "100" is an error, including a null response.
            if (response?.Status != "100")
            {
                error = "SetRegionsStatus: " + response?.Status;
            }
        }
            catch (Exception ex)
        {
            error = "SetRegionsException: " + ex.Message;
        }
        
        // Load data again, as APK task module might have changed
        if (string.IsNullOrEmpty(error))
        {
            try
            {
                if (!await RequestHelper.Instance.LoadStartupData())
                {
                    error = "LoadStartupData Failed";
                }
            }
            catch (Exception ex)
            {
                error = "LoadStartupData Exception: " + ex.Message;
            }
        }

        if (!string.IsNullOrEmpty(error))
        {
            // Hide the callers' waiting popup, so the error is not shown above it
            await MopupService.Instance.PopAsyncSecure();
            await MopupService.Instance.PushAsync(new NotificationPopup
            {
                Type = NotificationPopup.NotificationPopupType.Error,
                Message = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), error)
            });
            
            return false;
        }
        
        // Remove flag after completion and save persistently
        SessionData.Instance.Data.RequireRegionSelection = null;
        // Saves the cleared flag so region selection is not required again on the next start.
        await DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Instance.Data);
        return true;
    }

    /// <summary>
    /// Inserts the main page directly beneath this page, then pops the stack to its root without
    /// animation.
    /// </summary>
    private async Task StartApp()
    {
        // We need to push a new page, otherwise the app will get hung this way
        Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), this);
        await Navigation.PopToRootAsync(false);
    }

    /// <summary>
    /// May be raised from a background thread, hence the main-thread dispatch; StatusText is
    /// refreshed only once every download is complete.
    /// </summary>
    private void DownloadProgressUpdated(object sender, AvailableRegion availableRegion)
    {
        if (DownloadManager.Instance.AllDownloadsCompleted)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(StatusText));
            });
        }
    }

    /// <summary>
    /// A new Command is built on each read of this property.
    /// </summary>
    public Command OnDownloadClicked => new Command(async () =>
    {
        // Ignore clicks during processing to prevent multiple actions
        if (!_Clicked)
        {
            _Clicked = true;
            
            // Once downloads have started the button reads "Done" and just enters the app.
            if (_IsDownloadStarted)
            {
                await StartApp();
            }
            else
            {
                // Check for enough storage
                if (DownloadManager.Instance.FreeDiskSpace < _ExpectedDownloadSize)
                {
                    var message = new NotificationPopup
                    {
                        Type = NotificationPopup.NotificationPopupType.Error,
                        Message = StringTableManager.Instance.GetText("DC3_Download_Error_Storage")
                    };
                    await MopupService.Instance.PushAsync(message);
                    // Reset here because the early return skips the reset at the end.
                    _Clicked = false;
                    return;
                }

                // Show warning for mobile data unless connected via WiFi
                if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    await StartDownloads();
                }
                else
                {
                    var message = new MessageBox
                    {
                        Message = StringTableManager.Instance.GetText("DC3_Download_CellularData_Message"),
                        Buttons = new List<MessageBox.Button>
                        {
                            new()
                            {
                                Title = StringTableManager.Instance.GetText("DC3_Download_CellularData_Continue"),
                                IsPrimary = true,
                                Action = async () => await StartDownloads()
                            },
                            new()
                            {
                                Title = StringTableManager.Instance.GetText("DC3_Common_Cancel")
                            }
                        }
                    };
                    
                    await MopupService.Instance.PushAsync(message);
                }
            }
            
            _Clicked = false;
        }
    });

    /// <summary>
    /// Pushes its own loading popup. When SetRegions fails, that popup has already been popped
    /// there.
    /// </summary>
    private async Task StartDownloads()
    {
        Analytics.TrackEvent(nameof(RegionPageBase), new Dictionary<string, string>
        {
            { "Status", "StartDownloads" }
        });

        // Show waiting popup
        await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());
        
        if (await SetRegions())
        {
            // Stored as true here and as false on the online path.
            SessionData.Data.VideosDownloaded = true;
            await DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Data);
            
            DownloadManager.Instance.IsDownloading = true;
            _IsDownloadStarted = true;
            
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(TitleText));
                OnPropertyChanged(nameof(MessageText));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(DownloadButtonTitle));
                OnPropertyChanged(nameof(HasUseOnlineButton));
                OnPropertyChanged(nameof(HasDownloadButton));
                
                // Walks backwards so RemoveAt does not shift entries not yet checked. Unselected
                // entries are dropped; selected ones are hidden and marked as started.
                for (int i = AvailableRegions.Count - 1; i >= 0; i--)
                {
                    if (!AvailableRegions[i].IsSelected)
                    {
                        AvailableRegions.RemoveAt(i);
                    }
                    else
                    {
                        AvailableRegions[i].IsVisible = false;
                        AvailableRegions[i].IsDownloadStarted = true;
                    }
                }

                // Clearing the source first makes the layout rebuild, since setting the same list
                // instance again would not raise a change.
                BindableLayout.SetItemsSource(RegionsList, null);
                BindableLayout.SetItemsSource(RegionsList, AvailableRegions);
            });
            
            // Not awaited. The items are rebuilt from the new selection, unused downloads are
            // deleted, and only items not yet downloaded are queued before the manager starts.
            Task.Run(() =>
            {
                DownloadManager.Instance.InitDownloadItems();
                DownloadManager.Instance.DeleteUnusedDownloads();
                
                foreach (var downloadItem in DownloadManager.Instance.DownloadItems.Where(x => !x.IsDownloaded))
                {
                    DownloadManager.Instance.QueueDownload(downloadItem);
                }
                DownloadManager.Instance.Start();
            });

            // Hide waiting popup
            await MopupService.Instance.PopAsyncSecure();
        }
    }

    /// <summary>
    /// Posts the selection like the download path, but records that videos are not downloaded and
    /// opens the main page at once.
    /// </summary>
    public Command OnUseOnlineClicked => new Command(async () =>
    {
        // Ignore clicks during processing to prevent multiple actions
        if (!_Clicked)
        {
            _Clicked = true;
            
            Analytics.TrackEvent(nameof(RegionPageBase), new Dictionary<string, string>
            {
                { "Status", "OnUseOnlineClicked" }
            });

            // Show waiting popup
            await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

            if (await SetRegions())
            {
                SessionData.Data.VideosDownloaded = false;
                await DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Instance.Data);
                
                await StartApp();

                // Hide waiting popup
                await MopupService.Instance.PopAsyncSecure();
            }
            
            _Clicked = false;
        }
    });
}
