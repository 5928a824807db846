using FenvaTix.Base.Student.Util;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System.Net.Http;
using FenvaTix.Base.Student.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Profile;
using AvailableRegion = FenvaTix.Base.Student.Session.Profile.AvailableRegion;

namespace FenvaTix.App.Base.Managers;

/// <summary>
/// Builds the list of videos and thumbnails to fetch for offline use, downloads them into the app
/// data directory and reports the bytes left per region.
/// </summary>
public class DownloadManager
{
    public List<AvailableRegion> AvailableRegions { get; private set; } = new List<AvailableRegion>();

    string _AppDataDirectory = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;

    private static DownloadManager _Instance;
    /// <summary>
    /// Created lazily. Abandon clears it, so the next access builds a fresh, empty manager.
    /// </summary>
    public static DownloadManager Instance => _Instance ?? (_Instance = new DownloadManager());

    HttpClient _HttpClient;

    List<DownloadItem> _DownloadQueue;

    /// <summary>
    /// Only the URL's file name is kept, so two URLs ending in the same file name share one local
    /// file.
    /// </summary>
    public string GetLocalPath(string url) => Path.Combine(_AppDataDirectory, Path.GetFileName(url));

    bool IsDownloaded(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }

        var localPath = GetLocalPath(url);
        return File.Exists(localPath);
    }

    /// <summary>
    /// Falls back to the remote URL until the file exists locally, so playback works before the
    /// download finishes.
    /// </summary>
    public string GetMediaPath(string url)
    {
        if (IsDownloaded(url))
        {
            return GetLocalPath(url);
        }

        return url;
    }

    /// <summary>
    /// DownloadItems must be set first, normally by InitDownloadItems. Only .jpg and .mp4 files
    /// whose names match no download item are removed, and the extension check ignores case.
    /// </summary>
    public void DeleteUnusedDownloads()
    {
        var localDownloads = Directory.GetFiles(FileSystem.AppDataDirectory).Where(x =>
        {
            var ext = Path.GetExtension(x).ToLower();
            return ext == ".jpg" || ext == ".mp4";
        });

        var downloadItemFileNames = DownloadItems.Select(x => x.LocalFileName);
        foreach (var localDownload in localDownloads)
        {
            var localDownloadFileName = Path.GetFileName(localDownload);
            if (!downloadItemFileNames.Contains(localDownloadFileName))
            {
                try
                {
                    File.Delete(localDownload);
                    LogManager.Log("unused download deleted: " + localDownload);
                }
                catch (Exception e)
                {
                    LogManager.Log("Exception deleting unused download " + localDownload + ": " + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Free space of the app data folder. Returns 0 when the query fails, so 0 means either no space or unknown.
    /// </summary>
    public long FreeDiskSpace
    {
        get
        {
            long freeBytesAvailable = 0;
            try
            {
#if ANDROID
                var path = new Java.IO.File(FileSystem.AppDataDirectory);
                var space = path.UsableSpace;
                freeBytesAvailable = space;
#else
                freeBytesAvailable = new DriveInfo(FileSystem.AppDataDirectory).AvailableFreeSpace;
#endif

            }
            catch (Exception e)
            {
                LogManager.Log("GetFreeDiskSpace Exception: " + e.Message);
            }

            return freeBytesAvailable;
        }
    }

    public bool IsDownloading { get; set; }

    public List<DownloadItem> DownloadItems { get; set; }

    SessionData SessionData => SessionData.Instance;

    public event EventHandler<AvailableRegion> DownloadProgressUpdated;

    public void FireDownloadProgressUpdated(DownloadItem downloadItem)
    {
        // Remaining bytes are expected size minus bytes received, summed over all items of the
        // same kind. A finished download sets both sizes to the same value, so it adds nothing.
        // Example: an unfetched 40,000,000-byte video leaves 40,000,000.
        long bytesRemaining = 0;
        AvailableRegion availableRegion = null;

        switch (downloadItem.ItemType)
        {
            case DownloadItem.DownloadItemType.Region:
            {
                // Region items are matched by region id, and the matching region may be of type
                // Region or TechPackage.
                var downloadItems = Instance.DownloadItems
                    ?.Where(x => x.RegionId == downloadItem.RegionId &&
                                 x.ItemType == DownloadItem.DownloadItemType.Region);
                if (downloadItems != null)
                {
                    bytesRemaining = downloadItems.Sum(x => x.ExpectedSize) - downloadItems.Sum(x => x.BytesReceived);
                    availableRegion = AvailableRegions?.FirstOrDefault(x =>
                        x.Id == downloadItem.RegionId &&
                        (x.Type == AvailableRegion.AvailableRegionType.Region ||
                         x.Type == AvailableRegion.AvailableRegionType.TechPackage));
                }

                break;
            }
            case DownloadItem.DownloadItemType.BasicTask:
            {
                // Basic task items share one total whatever their region id.
                var downloadItems = Instance.DownloadItems
                    ?.Where(x => x.ItemType == DownloadItem.DownloadItemType.BasicTask);
                if (downloadItems != null)
                {
                    bytesRemaining = downloadItems.Sum(x => x.ExpectedSize) - downloadItems.Sum(x => x.BytesReceived);
                    availableRegion = AvailableRegions?.FirstOrDefault(x =>
                        x.Type == AvailableRegion.AvailableRegionType.BasicTasks);
                }

                break;
            }
            default:
            {
                LogManager.Log($"Unknown downloadItem.ItemType: {downloadItem.ItemType}");
                break;
            }
        }

        if (availableRegion != null)
        {
            // Set on the main thread; Download reports there, so this runs at once.
            MainThread.BeginInvokeOnMainThread(() => { availableRegion.RemainingFileSize = bytesRemaining; });
        }
        else
        {
            LogManager.Log($"Region {downloadItem.RegionId ?? "null"}, type {downloadItem.ItemType} not found");
        }

        if (AllDownloadsCompleted)
        {
            IsDownloading = false;
        }

        // Fires even with a null region when none matched.
        DownloadProgressUpdated?.Invoke(this, availableRegion);
    }

    public bool AllDownloadsCompleted
    {
        get
        {
            // A null list reports not completed. An empty list reports completed, because All is
            // true when there are no elements.
            var availableRegions = AvailableRegions;
            if (availableRegions == null)
            {
                return false;
            }

            return availableRegions.All(x => x.IsDownloadCompleted == true);
        }
    }

    public void InitDownloadItems()
    {
        // Rebuilds the list from scratch from the session's lists, tests and, when present, basic
        // tasks. Duplicates are dropped by URL, so the first item seen keeps its region id.
        DownloadItems = new List<DownloadItem>();
        var lists = SessionData.Lists?.Lists ?? new List<List>();
        foreach (var list in lists)
        {
            foreach (var group in list.Groups ?? new List<Group>())
            {
                foreach (var item in group.Items ?? new List<Item>())
                {
                    // Only items with a video get entries. A thumbnail has no known size, so its
                    // expected size is 0 until it is on disk.
                    if (!string.IsNullOrEmpty(item.Video?.VideoUrl))
                    {
                        var videoDownloadItem = new DownloadItem(item.Video.VideoUrl)
                            { RegionId = list.Id, ExpectedSize = item.Video.VideoFileSize, ItemType = DownloadItem.DownloadItemType.Region };
                        var thumbnailDownloadItem = new DownloadItem(item.Video.ThumbnailUrl)
                            { RegionId = list.Id, ItemType = DownloadItem.DownloadItemType.Region };
                        AddDownloadItemIfNotExists(videoDownloadItem);
                        AddDownloadItemIfNotExists(thumbnailDownloadItem);
                    }
                }
            }
        }

        var tests = SessionData.Tests?.Tests ?? new List<Test>();
        foreach (var test in tests)
        {
            InitQuestionsDownloadItems(test, DownloadItem.DownloadItemType.Region);
        }

        if (SessionData.HasBasicTasks)
        {
            var licenseClasses = SessionData.BasicTasks?.LicenseClasses ?? new List<BasicTasksLicenseClass>();
            InitBasicTaskVideoDownloadItems(licenseClasses);
        }
    }

    private void AddDownloadItemIfNotExists(DownloadItem downloadItem)
    {
        // Contains compares by Url through DownloadItem.Equals.
        if (!DownloadItems.Contains(downloadItem))
        {
            DownloadItems.Add(downloadItem);
        }
    }

    void InitBasicTaskVideoDownloadItems(List<BasicTasksLicenseClass> licenseClasses)
    {
        foreach (var licenseClass in licenseClasses)
        {
            foreach (var task in licenseClass.Tasks)
            {
                if (!string.IsNullOrEmpty(task.DetailVideoUrl))
                {
                    var videoDownloadItem =
                        new DownloadItem(task.DetailVideoUrl)
                            { ExpectedSize = task.DetailVideoFileSize, ItemType = DownloadItem.DownloadItemType.BasicTask };
                    var thumbnailDownloadItem =
                        new DownloadItem(task.DetailThumbnailUrl)
                            { ItemType = DownloadItem.DownloadItemType.BasicTask };

                    AddDownloadItemIfNotExists(videoDownloadItem);
                    AddDownloadItemIfNotExists(thumbnailDownloadItem);
                }

                InitQuestionsDownloadItems(task, DownloadItem.DownloadItemType.BasicTask);
            }
        }
    }

    void InitQuestionsDownloadItems(Test test, DownloadItem.DownloadItemType downloadItemType)
    {
        foreach (var question in test.Questions ?? new List<Question>())
        {
            if (!string.IsNullOrEmpty(question.VideoUrl))
            {
                // Uses the test's region id. Otherwise region items get the localized
                // unnamed-region text and basic task items get null.
                var regionId = test.Region?.Id ??
                               ((downloadItemType == DownloadItem.DownloadItemType.Region)
                                   ? StringTableManager.Instance.GetText("DC3_Test_UnnamedRegion")
                                   : null);
                var videoDownloadItem = new DownloadItem(question.VideoUrl)
                    { RegionId = regionId, ExpectedSize = question.VideoFileSize, ItemType = downloadItemType };
                var thumbnailDownloadItem = new DownloadItem(question.ThumbnailUrl)
                    { RegionId = regionId, ItemType = downloadItemType };

                AddDownloadItemIfNotExists(videoDownloadItem);
                AddDownloadItemIfNotExists(thumbnailDownloadItem);
            }
        }
    }

    /// <summary>
    /// Each URL counts once even when tasks share it. Thumbnails are tracked only to skip repeats
    /// and add no size. Example: two tasks sharing one 5,000,000-byte video give 5,000,000.
    /// </summary>
    public long BasicTasksDownloadSize
    {
        get
        {
            var urlList = new List<string>();
            long size = 0;
            var licenseClasses = SessionData.BasicTasks?.LicenseClasses ?? new List<BasicTasksLicenseClass>();
            foreach (var licenseClass in licenseClasses)
            {
                foreach (var task in licenseClass.Tasks)
                {
                    if (!string.IsNullOrEmpty(task.DetailVideoUrl) && !urlList.Contains(task.DetailVideoUrl))
                    {
                        urlList.Add(task.DetailVideoUrl);
                        size += task.DetailVideoFileSize;
                    }

                    if (!string.IsNullOrEmpty(task.DetailThumbnailUrl) && !urlList.Contains(task.DetailThumbnailUrl))
                    {
                        urlList.Add(task.DetailThumbnailUrl);
                    }

                    foreach (var question in task.Questions)
                    {
                        if (!string.IsNullOrEmpty(question.VideoUrl) && !urlList.Contains(question.VideoUrl))
                        {
                            urlList.Add(question.VideoUrl);
                            size += question.VideoFileSize;
                        }

                        if (!string.IsNullOrEmpty(question.ThumbnailUrl) && !urlList.Contains(question.ThumbnailUrl))
                        {
                            urlList.Add(question.ThumbnailUrl);
                        }
                    }
                }
            }

            return size;
        }
    }

    /// <summary>
    /// Only drops the singleton; existing references to this instance are unaffected.
    /// </summary>
    public void Abandon()
    {
        _Instance = null;
    }

    public void QueueDownload(DownloadItem downloadItem)
    {
        _DownloadQueue ??= new List<DownloadItem>();
        _DownloadQueue.Add(downloadItem);
    }

    /// <summary>
    /// Expects at least one prior QueueDownload. Five workers split the queue by index modulo 5,
    /// each downloading its items one after another. With 12 items, the first worker takes 0, 5 and
    /// 10, and the second takes 1, 6 and 11. Returns without waiting for the workers.
    /// </summary>
    public void Start()
    {
        Task.WhenAll(
            Task.Run(async () =>
            {
                for (var i = 0; i < _DownloadQueue.Count; i += 5)
                {
                    await Download(_DownloadQueue[i]);
                }
            }),
            Task.Run(async () =>
            {
                for (var i = 1; i < _DownloadQueue.Count; i += 5)
                {
                    await Download(_DownloadQueue[i]);
                }
            }),
            Task.Run(async () =>
            {
                for (var i = 2; i < _DownloadQueue.Count; i += 5)
                {
                    await Download(_DownloadQueue[i]);
                }
            }),
            Task.Run(async () =>
            {
                for (var i = 3; i < _DownloadQueue.Count; i += 5)
                {
                    await Download(_DownloadQueue[i]);
                }
            }),
            Task.Run(async () =>
            {
                for (var i = 4; i < _DownloadQueue.Count; i += 5)
                {
                    await Download(_DownloadQueue[i]);
                }
            })
        );
    }

    async Task Download(DownloadItem downloadItem)
    {
        // One HttpClient is created on first use and reused for every item.
        if (_HttpClient == null)
        {
            _HttpClient = new HttpClient();
        }

        long size = 0;
        string tmp = null;
        try
        {
            // ResponseHeadersRead streams the body to disk instead of buffering the whole video in
            // memory.
            using (var response = await _HttpClient.GetAsync(downloadItem.Url,
                       HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                // A missing Content-Length is recorded as 0.
                size = response.Content.Headers.ContentLength ?? 0;

                // Written to a temp file first, so a partial download never appears under the
                // final name that IsDownloaded and GetMediaPath check for.
                tmp = Path.GetTempFileName();

                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = File.OpenWrite(tmp))
                {
                    await stream.CopyToAsync(fileStream);
                }
                // Moved once the file is written and closed.
                File.Move(tmp, downloadItem.LocalPath);
            }
        }
        catch (Exception e)
        {
            // Failed items are not reported, so their bytes stay counted as remaining. Their temp
            // file is removed.
            LogManager.Log("DownloadManager.StartDownload Exception: " + e.Message);
            if (tmp != null)
            {
                File.Delete(tmp);
            }
            return;
        }

        // The actual length replaces the expected size, so this item adds nothing to the remaining
        // bytes.
        downloadItem.ExpectedSize = size;
        downloadItem.BytesReceived = size;

        // Reported on the main thread one item at a time, so the workers' remaining sizes are
        // summed and set in order and the completion checks see them.
        await MainThread.InvokeOnMainThreadAsync(() => FireDownloadProgressUpdated(downloadItem));

        LogManager.Log("Download " + downloadItem.Url + " completed");
    }

    /// <summary>
    /// Identity is the URL: Equals and GetHashCode use only Url.
    /// </summary>
    public class DownloadItem
    {
        public DownloadItem(string url)
        {
            Url = url;
            // A file already on disk from an earlier session counts as expected and received at its
            // current length; a video's item then sets its declared size. An item without a URL
            // (a missing thumbnail) is never on disk.
            IsDownloaded = url != null && File.Exists(LocalPath);
            if (IsDownloaded)
            {
                try
                {
                    var fileInfo = new FileInfo(DownloadManager.Instance.GetLocalPath(url));
                    ExpectedSize = BytesReceived = fileInfo.Length;
                }
                catch (Exception e)
                {
                    LogManager.Log("DownloadItem GetFileSize: " + e.Message);
                }
            }
        }

        public string Url { get; set; }

        public bool IsDownloaded { get; set; }

        public string RegionId { get; set; }

        public long ExpectedSize { get; set; }

        public long BytesReceived { get; set; }

        public DownloadItemType ItemType { get; set; }

        public string LocalFileName => Path.GetFileName(Url);

        public string LocalPath => Path.Combine(FileSystem.AppDataDirectory, LocalFileName);

        public override bool Equals(object obj)
        {
            return (obj as DownloadItem).Url == Url;
        }

        public override string ToString()
        {
            return Url;
        }

        public override int GetHashCode()
        {
            return Url.GetHashCode();
        }

        public enum DownloadItemType
        {
            Region,
            BasicTask,
        }
    }

}
