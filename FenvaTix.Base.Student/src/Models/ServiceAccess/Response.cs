/*
 * Base response type holding the JSON "status" and "error" strings; RequestHelper compares Status.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class Response
	{
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("error")]
		public string Error { get; set; }
	}
}
