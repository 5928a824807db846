/*
 * Wrapper holding per-question results under the JSON "questions" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class TestResult
	{
		[JsonProperty("questions")]
		public List<QuestionResult> QuestionResults { get; set; }
	}
}
