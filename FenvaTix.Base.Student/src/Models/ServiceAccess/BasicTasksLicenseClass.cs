/*
 * One license class in the basic-tasks response, grouping the BasicTask items read from the JSON
 * "exams" array with a "head" image.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class BasicTasksLicenseClass
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("class")]
		public string LicenseClass { get; set; }

		[JsonProperty("exams")]
		public List<BasicTask> Tasks { get; set; }
		
		[JsonProperty("head")]
		public string Image { get; set; }
	}
}
