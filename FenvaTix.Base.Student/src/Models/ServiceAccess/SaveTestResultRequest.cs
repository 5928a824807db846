/*
 * Test outcome with correct and wrong counts, a timestamp, the device type and the per-question
 * TestResult.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class SaveTestResultRequest
	{
		public string TestId { get; set; }

		public int CorrectAnswersCount { get; set; }

		public int WrongAnswersCount { get; set; }

		public long Timestamp { get; set; }

		public string DeviceType { get; set; }
		
		public TestResult TestResult { get; set; }
	}
}
