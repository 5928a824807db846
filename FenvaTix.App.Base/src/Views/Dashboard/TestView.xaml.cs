/*
 * Builds the dashboard's list of test rows from the session's tests, keeping only tests that have
 * a matching statistic in the startup data. Each row's colour, text colour and localized status
 * text are derived from its passed count and failed flag. A region heading is set only on the
 * first row of each run of consecutive tests sharing a region.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;

namespace FenvaTix.App.Base.Views.Dashboard;

public partial class TestView : ContentView
{
    public TestView()
    {
        // Tests is filled before InitializeComponent, so it is already populated when the view's
        // components are created.
        this.InitTests();
        this.InitializeComponent();
    }

    private SessionData SessionData => SessionData.Instance;

    private void InitTests()
    {
        this.Tests = new();

        // Holds the region name of the last added row; null both before any row and after an
        // unnamed region. Regions A, A, null, B yield headings "A", none, the unnamed-region text,
        // then "B". A leading unnamed test gets no heading.
        string? currentRegion = null;

        foreach (FenvaTix.Base.Student.Models.ServiceAccess.Test test in this.SessionData.Tests?.Tests ?? new())
        {
            // Tests without a statistic of the same Id are skipped and leave the region tracking
            // untouched.
            TestStatistic? testStatistic = this.SessionData.StartupData?.TestStatistics?.FirstOrDefault(x => x.Id == test.Id);

            if (testStatistic != null)
            {
                string? region = null;
                if (test.Region == null)
                {
                    if (currentRegion != null)
                    {
                        currentRegion = null;
                        region = StringTableManager.Instance.GetText("DC3_Test_UnnamedRegion");
                    }
                }
                else if (test.Region.Name != currentRegion)
                {
                    currentRegion = test.Region.Name;
                    region = currentRegion;
                }

                this.Tests.Add(new Test
                {
                    Region = region,
                    Name = test.Name,
                    Passed = test.GetPassedCount(),
                    IsFailed = test.GetIsFailed()
                });
            }
        }
    }

    public List<Test> Tests { get; private set; } = null!;

    public class Test
    {
        public string? Region { get; set; }
        public string? Name { get; set; }
        public int Passed { get; set; }
        public bool IsFailed { get; set; }

        public bool ShowRegion => !string.IsNullOrEmpty(this.Region);

        /// <summary>
        /// True for a count of 2 or more.
        /// </summary>
        public bool PassedTwice => this.Passed > 1;

        public Color Color
        {
            get
            {
                // A passed count wins over the failed flag, so a test with Passed 1 and IsFailed
                // true gets the passed colour.
                if (this.Passed >= 1)
                {
                    return Color.FromArgb("#77cc00");
                }
                else if (this.IsFailed)
                {
                    return Color.FromArgb("#FF7857");
                }
                else
                {
                    return Color.FromArgb("#D2D7DF");
                }
            }
        }

        public Color TextColor
        {
            get
            {
                // Black is used only for unseen tests; passed or failed rows reuse Color.
                if (this.Passed == 0 && !this.IsFailed)
                {
                    return Colors.Black;
                }
                else
                {
                    return this.Color;
                }
            }
        }

        public string Status
        {
            get
            {
                if (this.Passed >= 1)
                {
                    // The localized text is used as a format string with Passed as its argument.
                    return string.Format(StringTableManager.Instance.GetText("DC3_Dashboard_Test_Passed_Count"), this.Passed);
                }
                else if (this.IsFailed)
                {
                    return StringTableManager.Instance.GetText("DC3_Dashboard_Test_Failed");
                }
                else
                {
                    return StringTableManager.Instance.GetText("DC3_Dashboard_Test_Unseen");
                }
            }
        }
    }
}
