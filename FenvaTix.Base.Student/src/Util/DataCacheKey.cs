/*
 * Cache keys for stored data sets, with implicit values 0 through 7.
 */
namespace FenvaTix.Base.Student.Util
{
	public enum DataCacheKey
	{
		LocalData,
		StartupData,
		Lists,
		Tests,
		BasicTasks,
		Lessons,
		PendingTestResults,
		TestProgresses
	}
}
