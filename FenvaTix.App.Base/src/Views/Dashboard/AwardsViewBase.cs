/*
 * Builds the dashboard's award list once, at construction, from the current session's test results
 * and basic tasks. Three fixed test awards come first, then one award per license class that has a
 * task with at least one non-empty question. Each award picks its image name from whether it was
 * achieved.
 */
using FenvaTix.App.Base.Helpers;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;

namespace FenvaTix.App.Base.Views.Dashboard;

public class AwardsViewBase : ContentView
{
  public AwardsViewBase()
  {
    InitAwards();
  }

  SessionData SessionData => SessionData.Instance;

  public List<Award> Awards { get; private set; }

  private void InitAwards()
  {
    var awards = new List<Award>();

    awards.Add(new Award()
    {
      Title = TextUtil.GetFormattedStringFromText(StringTableManager.Instance.GetText("DC3_Dashboard_Awards_FirstTest")),
      BaseImage = "award_firsttest",
      Achieved = SessionData.Tests?.Tests?.Any(x => x.GetIsPassed()) == true
    });

    awards.Add(new Award()
    {
      Title = TextUtil.GetFormattedStringFromText(String.Format(StringTableManager.Instance.GetText("DC3_Dashboard_Awards_Tests"), 1)),
      BaseImage = "award_tests",
      Achieved = SessionData.Tests?.Tests?.All(x => x.GetIsPassed()) == true
    });

    awards.Add(new Award()
    {
      Title = TextUtil.GetFormattedStringFromText(String.Format(StringTableManager.Instance.GetText("DC3_Dashboard_Awards_Tests"), 2)),
      BaseImage = "award_tests2",
      Achieved = SessionData.Tests?.Tests?.All(x => x.GetPassedCount() > 1) == true
    });

    Awards = awards;

    if (SessionData.HasBasicTasks)
    {
      // A null class list falls back to an empty one, so no awards are added.
      foreach (var licenseClass in SessionData.BasicTasks?.LicenseClasses ?? new List<BasicTasksLicenseClass>())
      {
        if (licenseClass.Tasks?.Any(x => x.Questions.IgnoreEmptyQuestions().Count > 0) == true)
        {
          Awards.Add(new Award()
          {
            Title = TextUtil.GetFormattedStringFromText(String.Format(StringTableManager.Instance.GetText("DC3_Dashboard_Awards_BasicTask"), licenseClass.LicenseClass)),
            BaseImage = "award_basictasks_" + licenseClass.GetShortName(),
            Achieved = licenseClass.Tasks?.All(x => x.GetIsPassed()) == true
          });
        }
      }
    }
  }

  public class Award
  {
    public FormattedString Title { get; set; }
    public String BaseImage { get; set; }
    /// <summary>
    /// For example, BaseImage "award_tests" becomes "award_tests_achieved" once Achieved is true.
    /// </summary>
    public String Image { get { return Achieved ? BaseImage + "_achieved" : BaseImage; } }
    public Boolean Achieved { get; set; }
  }
}
