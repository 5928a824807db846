/*
 * Plain holder describing a report about an item, with types and message.
 */
namespace FenvaTix.Base.Student.Session.Test
{
    public class Report
    {
        public string ItemId { get; set; }
        public string ItemType { get; set; }
        public string ReportType { get; set; }
        public string Message { get; set; }
    }
}
