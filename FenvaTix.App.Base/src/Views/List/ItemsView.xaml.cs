/*
 * Shows a group's items as a list and, when the list has a map, as video pins on a map, and plays
 * an item's video when one is chosen. Init builds the ListItem rows and the pins from the group,
 * keeping only open homework in homework mode, then notifies bindings. A list row, or a pin
 * followed by the overlay's play button, goes through Play, which stores the item in _PlayingItem
 * so OnVideoCompleted can pass it to VideoSeen. VideoSeen marks open homework done in the cached
 * session lists, updates the row and the map overlay, raises HomeworkUpdated and reports the view
 * to the server.
 */
using System.ComponentModel;
using FenvaTix.App.Base.Managers;
using FenvaTix.App.Base.Services;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using Map = Microsoft.Maui.Controls.Maps.Map;
using DataCache = FenvaTix.App.Base.Managers.DataCache;

namespace FenvaTix.App.Base.Views.List;

public partial class ItemsView : ContentView
{
    /// <summary>
    /// Row model bound by the list. Only HomeworkIcon raises change notifications, and it also
    /// raises them for HasHomeworkIcon, so VideoSeen can switch the icon on a row that is already
    /// shown. Changes to the other properties after binding are not announced.
    /// </summary>
    public class ListItem : INotifyPropertyChanged
    {
        private string _HomeworkIcon;

        public string Id { get; set; }
        public string Title { get; set; }
        public string ThumbnailUrl { get; set; }
        public bool HasVideo { get; set; }
        public bool IsPlayable { get; set; }
        public string HomeworkIcon
        {
            get => _HomeworkIcon;
            set
            {
                if (_HomeworkIcon != value)
                {
                    _HomeworkIcon = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HomeworkIcon)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasHomeworkIcon)));
                }
            }
        }

        public bool HasHomeworkIcon => !string.IsNullOrEmpty(HomeworkIcon);

        public event PropertyChangedEventHandler PropertyChanged;
    }

    #region Constructors

    public ItemsView()
    {
        // The map is built before the XAML tree. It stays outside mainGrid until the map segment
        // is shown.
        InitializeMap();
        InitializeComponent();
    }

    #endregion

    #region Fields

    private FenvaTix.Base.Student.Models.ServiceAccess.List _list;
    private Group _group;
    private bool _isHomeworkMode;

    private Map _map;
    private Item _PlayingItem;

    /// <summary>
    /// 0.5625 is 9/16, so ImageHeight gives a 16:9 height for the full screen width.
    /// </summary>
    private const double Ratio = 0.5625;
    private Item _MapSelectedItem;
    /// <summary>
    /// Set while a list selection is being handled, so further selections are ignored until Play
    /// returns.
    /// </summary>
    private bool _Clicked;

    #endregion

    #region Propeties

    private SessionData SessionData => SessionData.Instance;

    public bool ShowList { get; set; } = true;

    public bool HasMap { get; set; }

    public bool ShowMap { get; set; } = false;

    #endregion

    #region Events

    public event EventHandler HomeworkUpdated;

    #endregion

    #region Constructors

    private void InitializeMap()
    {
        _map = new Map();
        _map.MapClicked += map_MapClicked;
        // The row is set now, so each later mainGrid.Add puts the map in row 1.
        Microsoft.Maui.Controls.Grid.SetRow(_map, 1);
    }

    #endregion

    #region Methods

    public void OnAppearing()
    {
        // The map is only put back if the map segment was active before OnDisappearing removed it.
        if (ShowMap && !mainGrid.Contains(_map))
        {
            mainGrid.Add(_map);
        }
    }

    public void OnDisappearing()
    {
        if (mainGrid.Contains(_map))
        {
            mainGrid.Remove(_map);
        }
    }

    public void Init(FenvaTix.Base.Student.Models.ServiceAccess.List list, Group group, bool isHomeworkMode)
    {
        // Clearing this makes the next switch to the map segment center on the new pins.
        _MapLoaded = false;
        Items = new List<ListItem>();
        _list = list;
        _group = group;
        _isHomeworkMode = isHomeworkMode;

        // Handlers are detached from the old pins before they are cleared, so dropped pins no
        // longer call OnPinClicked.
        foreach (var oldPin in _map.Pins)
            oldPin.MarkerClicked -= OnPinClicked;

        _map.Pins.Clear();

        foreach (var item in group.Items)
        {
            var isHomeworkItem = item.Homework == Homework.Open;

            // show only homework items for homework.
            if (!_isHomeworkMode || isHomeworkItem)
            {
                string homeworkIcon = null;
                if (item.Homework == Homework.Open) homeworkIcon = "homework_open";
                else if (item.Homework == Homework.Done) homeworkIcon = "homework_done";

                // Items without a video URL get the "list" image name; others get the local media
                // path of their thumbnail.
                var thumbnailUrl = string.IsNullOrEmpty(item.Video?.VideoUrl)
                    ? "list"
                    : DownloadManager.Instance.GetMediaPath(item.Video.ThumbnailUrl);

                Items.Add(new ListItem
                {
                    Id = item.Id,
                    Title = item.Name,
                    ThumbnailUrl = thumbnailUrl,
                    HasVideo = !string.IsNullOrEmpty(item.Video?.VideoUrl),
                    IsPlayable = item.IsPlayable,
                    HomeworkIcon = homeworkIcon,
                });

                // A latitude of exactly 0 counts as no location. Pins hold no reference to their
                // item, so OnPinClicked finds it again by its coordinates.
                if (item.Point != null && item.Point.Latitude != 0)
                {
                    if (!string.IsNullOrEmpty(item.Video?.VideoUrl))
                    {
                        var pin = new Pin
                        {
                            Location = new Microsoft.Maui.Devices.Sensors.Location(item.Point.Latitude, item.Point.Longitude),
                            Label = string.Empty,
                        };

                        pin.MarkerClicked += OnPinClicked;
                        _map.Pins.Add(pin);
                    }
                }
            }
        }

        // Requiring at least one pin keeps CenterMap's Pins[0] valid.
        HasMap = list.HasMap && _map.Pins.Count > 0;

        // Without a map but with the map segment still showing, the view falls back to the list.
        if (HasMap)
            CenterMap();
        else if (ShowMap)
            MakeListVisible();

        OnPropertyChanged(nameof(HasMap));
        OnPropertyChanged(nameof(Items));
    }

    /// <summary>
    /// Playable items open in the video player from their local media path. Non-playable items open
    /// the register page only for a demo account; otherwise nothing happens.
    /// </summary>
    private async Task Play(Item item)
    {
        // Note the item so the completion handler knows which one was played.
        if (item.IsPlayable)
        {
            _PlayingItem = item;

            await new VideoPlayer().PlayVideo(DownloadManager.Instance.GetMediaPath(item.Video.VideoUrl), OnVideoCompleted);
        }
        else
        {
            var data = FenvaTix.Base.Student.Session.SessionData.Instance.StartupData;
            if (data?.User?.DemoMode == DemoMode.DemoAccount)
                await Navigation.PushModalAsync(DCApplication.Instance.GetRegisterPage(true));
        }
    }

    private void OnVideoCompleted()
    {
        LogManager.Log("OnVideoCompleted");
        // The task reads _PlayingItem when it runs, so the item recorded by the latest Play is the
        // one reported.
        Task.Run(() => VideoSeen(_PlayingItem));
    }

    /// <summary>
    /// The homework update only happens when the item is still Open and the same item is found in
    /// SessionData.Lists by list, group and item Id. The server call is made for every completed
    /// video. A status other than "100" is treated as failure, and failures are only logged.
    /// </summary>
    private async Task VideoSeen(Item item)
    {
        if (item.Homework == Homework.Open)
        {
            var groupItem = SessionData.Lists?.Lists?.FirstOrDefault(x => x.Id == _list.Id)?.Groups?.FirstOrDefault(y => y.Id == _group.Id)?.Items?.FirstOrDefault(z => z.Id == item.Id);
            if (groupItem != null)
            {
                // 'lose' the homework icon in the local list.
                groupItem.Homework = Homework.Done;

                // The changed lists are written to the cache before the row and the overlay are
                // updated.
                await DataCache.Instance.Store(DataCacheKey.Lists, SessionData.Lists);

                var listItem = Items.FirstOrDefault(x => x.Id == item.Id);
                if (listItem != null)
                    listItem.HomeworkIcon = "homework_done";

                if (HasMap)
                {
                    // Reassigning with the session copy raises the overlay notifications, so the
                    // map detail shows the done icon.
                    if (MapSelectedItem?.Id == groupItem.Id)
                        MapSelectedItem = groupItem;
                }

                HomeworkUpdated?.Invoke(this, new EventArgs());
            }
        }

        try
        {
            var response = await new RequestManager().VideoSeen(new VideoSeenRequest
            {
                ListItemId = item.Id,
            });

            // if there's an issue at this point, raise an exception.
            if (response?.Status != "100")
                throw new Exception("VideoSeenInvalidResponse");
        }
        catch (Exception exception)
        {
            // ignore exceptions.
            LogManager.Log($"VideoSeen Exception: {exception.Message}");
        }
    }

    /// <summary>
    /// Every assignment, even of the same item, raises notifications for all four overlay
    /// properties that depend on it.
    /// </summary>
    private Item MapSelectedItem
    {
        get => _MapSelectedItem;
        set
        {
            _MapSelectedItem = value;

            OnPropertyChanged(nameof(MapPinSelected));
            OnPropertyChanged(nameof(MapSelectedVideoName));
            OnPropertyChanged(nameof(MapHomeworkIcon));
            OnPropertyChanged(nameof(HasMapHomeworkIcon));
        }
    }

    public bool MapPinSelected => MapSelectedItem != null;
    public string MapSelectedVideoName => MapSelectedItem?.Name;
    public string MapHomeworkIcon
    {
        get
        {
            if (MapSelectedItem?.Homework == Homework.Open) return "homework_open";
            if (MapSelectedItem?.Homework == Homework.Done) return "homework_done";

            return null;
        }
    }
    public bool HasMapHomeworkIcon => !string.IsNullOrEmpty(MapHomeworkIcon);

    private async void MapPlayVideo_Clicked(object sender, EventArgs e)
    {
        Analytics.TrackEvent("ItemsView", new Dictionary<string, string> { { "Status", "MapPlayVideo_Clicked" } });

        await Play(MapSelectedItem);
    }

    private void OnPinClicked(object sender, PinClickedEventArgs e)
    {
        // The pin is matched to a group item with a video by exact latitude and longitude. When
        // items share coordinates, the first one wins. If nothing matches, the selection is left
        // unchanged.
        var pin = sender as Pin;

        e.HideInfoWindow = true; //needed when app is dark mode on android. Otherwise, the info window will overlay our labels.

        foreach (var item in _group.Items)
        {
            if (!string.IsNullOrEmpty(item.Video?.VideoUrl))
            {
                if (item.Point?.Latitude == pin.Location.Latitude && item.Point?.Longitude == pin.Location.Longitude)
                {
                    MapSelectedItem = item;
                    break;
                }
            }
        }
    }

    private void map_MapClicked(object sender, MapClickedEventArgs e)
    {
        // clear the selected item to hide the detail overlay.
        if (MapSelectedItem != null)
            MapSelectedItem = null;
    }

    private void CenterMap()
    {
        _map.MoveToRegion(MapSpan.FromCenterAndRadius(_map.Pins[0].Location, Distance.FromKilometers(2)));
    }

    /// <summary>
    /// For example, a width of 1080 px at density 2.625 gives about 411.4 units, times 0.5625 ≈
    /// 231.4. If the display info throws, or the result is under 100, 220 is used.
    /// </summary>
    public double ImageHeight
    {
        get
        {
            double result;

            try
            {
                result = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * Ratio;
            }
            catch (Exception)
            {
                result = 0;
            }

            if (result < 100 /* most likely crap */)
                result = 220;

            return result;
        }
    }

    #endregion

    #region Events

    public List<ListItem> Items { get; set; }

    private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // The null case also covers the second event raised when the selection is cleared below.
        if (_Clicked || e.SelectedItem == null)
            return;

        _Clicked = true;

        Analytics.TrackEvent("ItemsView", new Dictionary<string, string> { { "Status", "ListView_ItemSelected" } });

        // Clearing the selection lets the same row be picked again.
        list.SelectedItem = null;

        var selectedItem = e.SelectedItem as ListItem;
        // The row's Id leads back to the group item. Rows without a video URL do nothing.
        var item = _group.Items.FirstOrDefault(x => x.Id == selectedItem.Id);
        if (item != null)
        {
            if (!string.IsNullOrEmpty(item.Video?.VideoUrl))
            {
                await Play(item);
            }
        }

        _Clicked = false;
    }

    private void ListSegment_Clicked(object sender, EventArgs e)
    {
        MakeListVisible();
    }

    /// <summary>
    /// Also used by Init when the map disappears while it is showing.
    /// </summary>
    private void MakeListVisible()
    {
        ShowList = true;
        ShowMap = false;

        // clear the map selected item to hide its overlay.
        MapSelectedItem = null;

        // remove the map to stop it from taking up memory.
        if (mainGrid.Contains(_map))
            mainGrid.Remove(_map);

        OnPropertyChanged(nameof(ShowList));
        OnPropertyChanged(nameof(ShowMap));
    }

    private bool _MapLoaded;

    /// <summary>
    /// Shows the map segment by adding the map to the grid and notifying both visibility flags.
    /// Centering happens only on the first switch after each Init.
    /// </summary>
    private async void MapSegment_Clicked(object sender, EventArgs e)
    {
        ShowList = false;
        ShowMap = true;

        if (!mainGrid.Contains(_map))
            mainGrid.Add(_map);

        OnPropertyChanged(nameof(ShowList));
        OnPropertyChanged(nameof(ShowMap));

        if (!_MapLoaded)
        {
            _MapLoaded = true;
            // Gives the newly added map a short delay in the layout before MoveToRegion is called.
            await Task.Delay(100);
            CenterMap();
        }
    }

    #endregion
}
