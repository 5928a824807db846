/*
 * Response whose JSON "exams" array deserializes into Test entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class GetTestsResponse : Response
	{
		[JsonProperty("exams")]
		public List<Test> Tests { get; set; }
	}
}
