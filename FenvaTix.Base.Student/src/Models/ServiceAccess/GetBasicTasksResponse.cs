/*
 * Response whose JSON "classes" array deserializes into license classes, each carrying its basic
 * tasks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class GetBasicTasksResponse : Response
	{
		[JsonProperty("classes")]
		public List<BasicTasksLicenseClass> LicenseClasses { get; set; }
	}
}
