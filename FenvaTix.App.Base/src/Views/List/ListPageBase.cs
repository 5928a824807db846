/*
 * A base for MAUI list pages that turns the session's lists into region tabs. For the selected
 * region it shows either one group's items directly or a list of groups with thumbnails. In
 * homework mode it opens on the first region with an open homework item and hides groups that have
 * none. The constructor builds only the tabs; a derived page calls Init to fill the list, and the
 * region command rebuilds it on each tab change. The bound properties are plain auto-properties,
 * so InitList raises OnPropertyChanged for them itself.
 */
using Tab = FenvaTix.App.Base.Controls.TabsView.Tab;
using FenvaTix.App.Base.Managers;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Mopups.Hosting;
using Mopups.Services;

namespace FenvaTix.App.Base.Views.List
{
    public abstract class ListPageBase : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; it decides the title, the first selected tab, which groups
        /// are shown and whether the empty-homework state is computed.
        /// </summary>
        private bool _IsHomeworkMode;

        /// <summary>
        /// Passed on to every ItemsPage pushed from here, and invoked by OnHomeworkUpdated.
        /// </summary>
        private Action HomeworkUpdated;

        /// <summary>
        /// Set while a group page is being pushed, so a second tap during the await opens nothing.
        /// </summary>
        private bool _ClickLock = false;

        /// <summary>
        /// Image height as a fraction of the screen width, used by ImageHeight.
        /// </summary>
        private const double Ratio = .5625;

        public abstract ItemsView ItemsView
        {
            get;
        }

        public abstract ListView ListView
        {
            get;
        }

        /// <summary>
        /// Only the tabs are built here; the groups or items come later, from Init or the region
        /// command.
        /// </summary>
        public ListPageBase(bool isHomeworkMode = false, Action homeworkUpdated = null)
        {
            _IsHomeworkMode = isHomeworkMode;
            HomeworkUpdated = homeworkUpdated;
            InitRegions();
        }

        protected void Init()
        {
            // With no regions InitList would throw, because no tab is selected for Regions.First
            // to find.
            if (Regions.Count > 0)
            {
                InitList();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ItemsView.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ItemsView.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returns true, which swallows the back press, while any popup is open; otherwise the
            // default back handling runs.
            return MopupService.Instance.PopupStack.Count > 0;
        }

        public string PageTitle
        {
            get
            {
                if (!_IsHomeworkMode)
                {
                    return StringTableManager.Instance.GetText("DC3_Start_List");
                }
                return StringTableManager.Instance.GetText("DC3_Dashboard_List_Homework_TItle");
            }
        }

        private void InitRegions()
        {
            // If the session has no lists, Regions stays empty and no tab is selected.
            Regions = new List<Tab>();

            foreach (FenvaTix.Base.Student.Models.ServiceAccess.List region in SessionData.Instance.Lists?.Lists ?? new List<FenvaTix.Base.Student.Models.ServiceAccess.List>())
            {
                Regions.Add(new Tab()
                {
                    Id = region.Id,
                    Title = region.Name
                });
            }

            if (Regions.Count > 0)
            {
                if (_IsHomeworkMode)
                {
                    // In homework mode the region that opens first is the first one holding an
                    // open homework item; if none has one, the first tab is selected instead.
                    var currentRegion = SessionData.Instance.Lists?.Lists?.FirstOrDefault(x => x.Groups.Any(y => y.Items.Any(z => z.Homework == Homework.Open)));
                    if (currentRegion != null)
                    {
                        Regions.First(x => x.Id.ToString() == currentRegion.Id).Selected = true;
                    }
                }

                // This runs in both modes, so whenever regions exist exactly one tab ends up
                // selected.
                if (!Regions.Any(x => x.Selected))
                {
                    Regions.First().Selected = true;
                }
            }
        }

        public List<Tab> Regions
        {
            get;
            set;
        }

        public List<ItemsView.ListItem> Items
        {
            get;
            set;
        }

        public int RegionsBarHeight
        {
            get
            {
                // A single region gets no tab bar, so it takes zero height.
                if (Regions.Count <= 1)
                {
                    return 0;
                }
                return 77;
            }
        }

        public Command OnRegionSelected
        {
            get
            {
                // A new Command is created on each read; each run rebuilds the list for the tab
                // that is selected now.
                return new Command(() =>
                {
                    InitList();
                });
            }
        }

        private void InitList()
        {
            // Tab ids are compared to list ids as strings; First throws if no tab is selected or
            // the id is missing from the session lists.
            var currentRegion = SessionData.Instance.Lists.Lists.First(x => x.Id == Regions.First(y => y.Selected).Id.ToString());
            Groups = new List<Group>();

            // A region with one group skips the group list and hands that group straight to
            // ItemsView.
            if (currentRegion.Groups.Count == 1)
            {
                ShowGroups = false;
                ShowItems = true;
                ItemsView.Init(currentRegion, currentRegion.Groups.First(), _IsHomeworkMode);
            }
            else
            {
                ShowItems = false;
                ShowGroups = true;

                foreach (var group in currentRegion.Groups)
                {
                    var show = false;
                    if (_IsHomeworkMode)
                    {
                        show = group.Items.Any(x => x.Homework == Homework.Open);
                    }

                    // Uses the media path of the first item in the group that has a video
                    // thumbnail URL; "list" is used when no item has one or the path comes back
                    // empty.
                    var thumbnailUrl = DownloadManager.Instance.GetMediaPath(group.Items.FirstOrDefault(x => !string.IsNullOrEmpty(x.Video?.ThumbnailUrl))?.Video.ThumbnailUrl);
                    if (string.IsNullOrEmpty(thumbnailUrl))
                    {
                        thumbnailUrl = "list";
                    }

                    // In homework mode, groups with no open homework item are left out; otherwise
                    // every group is listed.
                    if (!_IsHomeworkMode || show)
                    {
                        Groups.Add(new Group()
                        {
                            Id = group.Id,
                            Title = group.Name,
                            ThumbnailUrl = thumbnailUrl
                        });
                    }
                }

                OnPropertyChanged(nameof(Groups));
            }

            OnPropertyChanged(nameof(ShowGroups));
            OnPropertyChanged(nameof(ShowItems));

            if (_IsHomeworkMode)
            {
                // Checked over all groups of the region, so it is true only when no group at all
                // has an open homework item.
                ShowHomeworkEmpty = !currentRegion.Groups.Any(x => x.Items.Any(y => y.Homework == Homework.Open));
                OnPropertyChanged(nameof(ShowHomeworkEmpty));
            }
        }

        public bool ShowGroups
        {
            get;
            set;
        }

        public bool ShowItems
        {
            get;
            set;
        }

        public bool ShowHomeworkEmpty
        {
            get;
            set;
        }

        public List<Group> Groups
        {
            get;
            set;
        }

        public class Group
        {
            public string Id
            {
                get;
                set;
            }
            public string Title
            {
                get;
                set;
            }
            public string ThumbnailUrl
            {
                get;
                set;
            }
        }

        protected async Task OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!_ClickLock && e.SelectedItem != null)
            {
                _ClickLock = true;
                var currentRegion = SessionData.Instance.Lists.Lists.First(x => x.Id == Regions.First(y => y.Selected).Id.ToString());
                var group = currentRegion.Groups.First(x => x.Id == (e.SelectedItem as Group).Id);
                // Clearing the selection lets the same group be tapped again after returning from
                // its page.
                ListView.SelectedItem = null;
                await Navigation.PushAsync(new ItemsPage(currentRegion, group, _IsHomeworkMode) { HomeworkUpdated = HomeworkUpdated });
                _ClickLock = false;
            }
        }

        protected void OnHomeworkUpdated()
        {
            HomeworkUpdated?.Invoke();
        }
        public double ImageHeight
        {
            get
            {
                double height = 0;
                try
                {
                    // Width in device-independent units times 0.5625; for example, 1080 px at
                    // density 3 gives 360 × 0.5625 = 202.5.
                    height = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) * Ratio;
                }

                catch (Exception)
                {
                }
                // If the display info throws, height stays 0 and is raised here; any result below
                // 100 is floored to 100.
                if (height < 100)
                {
                    height = 100;
                }

                return height;
            }
        }
    }
}
