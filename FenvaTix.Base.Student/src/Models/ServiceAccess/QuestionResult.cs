/*
 * Per-question outcome inside a TestResult, holding the solutions and the user's answers as
 * integer lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class QuestionResult
	{
		[JsonProperty("id")]
		public string QuestionId { get; set; }

		[JsonProperty("solutions")]
		public List<int> Solutions { get; set; }

		[JsonProperty("useranswers")]
		public List<int> Answers { get; set; }
	}
}
