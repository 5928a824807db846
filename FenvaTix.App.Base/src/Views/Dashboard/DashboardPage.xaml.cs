/*
 * Builds the dashboard's tab strip from the current session and shows one section at a time. The
 * Test and Awards tabs are always added. The List and BasicTasks tabs are added only when the
 * session data holds matching content. The selected tab drives the four Show* flags, and the
 * tab-selected command re-raises those flags so the view re-reads them.
 */
using FenvaTix.App.Base.Controls;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;
using System.Runtime.CompilerServices;

namespace FenvaTix.App.Base.Views.Dashboard
{
    public partial class DashboardPage : ContentPage
    {
        #region Enums

        /// <summary>
        /// Values are stored as the tab Id and cast back in SelectedTab and InitTabs, so each must
        /// stay distinct.
        /// </summary>
        public enum Tab
        {
            Test = 0,
            List = 1,
            BasicTasks = 2,
            Awards = 3
        }

        #endregion


        #region Public

        public DashboardPage(Tab selectedTab = Tab.Test)
        {
            // Runs before InitializeComponent so Tabs is already filled when the XAML is built.
            InitTabs(selectedTab);

            InitializeComponent();
        }

        public List<TabsView.Tab> Tabs { get; private set; }

        public Command OnTabSelected
        {
            get
            {
                // Each read of the property creates a new Command. Its action re-raises all four
                // Show* flags together, then resets the scroll view to the top without animation;
                // the scroll task is not awaited.
                return new Command(() =>
                {
                    OnPropertyChanged(nameof(ShowTest));
                    OnPropertyChanged(nameof(ShowList));
                    OnPropertyChanged(nameof(ShowBasicTasks));
                    OnPropertyChanged(nameof(ShowAwards));
                    if (scrollView != null)
                    {
                        scrollView.InvalidateMeasure();
                        scrollView.ScrollToAsync(0, 0, false);
                    }
                });
            }
        }

        #endregion

        #region Private helpers

        private SessionData SessionData
        {
            get { return SessionData.Instance; }
        }

        private Tab SelectedTab
        {
            // First throws if no tab is selected. InitTabs always marks one, because the Test tab
            // is always present.
            get { return (Tab)Tabs.First(x => x.Selected).Id; }
        }

        public bool ShowTest
        {
            get { return SelectedTab == Tab.Test; }
        }

        public bool ShowList
        {
            get { return SelectedTab == Tab.List; }
        }

        public bool ShowBasicTasks
        {
            get { return SelectedTab == Tab.BasicTasks; }
        }

        public bool ShowAwards
        {
            get { return SelectedTab == Tab.Awards; }
        }

        private bool HasList
        {
            // True only when at least one item in some group has homework or a rating. A null
            // Lists collection yields false through the == true check.
            get { return SessionData.Lists is GetListsResponse lists && lists.Lists?.Any(x => x.Groups.Any(y => y.Items.Any(z => z.Homework != Homework.None || z.Rating != Rating.None))) == true; }
        }

        private bool HasBasicTasks
        {
            get
            { 
                // Questions are counted after IgnoreEmptyQuestions, so tasks whose questions are
                // all empty do not produce the tab.
                return SessionData.HasBasicTasks ? SessionData.BasicTasks.LicenseClasses?.Any(x => x.Tasks.Any(y => y.Questions.IgnoreEmptyQuestions().Count > 0)) == true : false;
            }
        }

        private void InitTabs(Tab selectedTab)
        {
            Tabs = [];
            Tabs.Add(new TabsView.Tab()
            {
                Id = Tab.Test,
                Title = StringTableManager.Instance.GetText("DC3_Start_Test"),
            });
            if (HasList)
            {
                Tabs.Add(new TabsView.Tab()
                {
                    Id = Tab.List,
                    Title = StringTableManager.Instance.GetText("DC3_Start_List"),
                });
            }
            if (HasBasicTasks)
            {
                Tabs.Add(new TabsView.Tab()
                {
                    Id = Tab.BasicTasks,
                    Title = StringTableManager.Instance.GetText("DC3_Start_BasicTasks"),
                });
            }
            Tabs.Add(new TabsView.Tab()
            {
                Id = Tab.Awards,
                Title = StringTableManager.Instance.GetText("DC3_Dashboard_Awards"),
            });
            // A requested tab that was not added, such as List when HasList is false, falls back
            // to the first tab, which is Test.
            var tab = Tabs.FirstOrDefault(x => (Tab)x.Id == selectedTab);
            if (tab != null)
            {
                tab.Selected = true;
            }
            else
            {
                Tabs.First().Selected = true;
            }
        }


        #endregion
    }
}
