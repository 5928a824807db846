/*
 * Plain report payload carrying a report type, an item type, a target id and a free-text note.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class CreateReportRequest
	{
		public string ReportType { get; set; }

		public string ReportItemType { get; set; }

		public string Id { get; set; }

		public string Note { get; set; }
	}
}
