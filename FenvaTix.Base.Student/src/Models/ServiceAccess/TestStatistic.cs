/*
 * Per-test pass and fail counts from the startup data's "exams" array, keyed by test id.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class TestStatistic
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("passed")]
		public int PassedCount { get; set; }

		[JsonProperty("failed")]
		public int FailedCount { get; set; }
	}
}
