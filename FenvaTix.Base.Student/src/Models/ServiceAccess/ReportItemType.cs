/*
 * String constants naming what kind of thing a report targets.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class ReportItemType
	{
		public const string Question = "question";
		public const string Item = "item";
	}
}
