/*
 * Payload recording how far a test has progressed, as an integer.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class SaveTestProgressRequest
	{
		public string TestId { get; set; }

		public int Progress { get; set; }
	}
}
