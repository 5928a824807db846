/*
 * Response whose JSON "cities" array deserializes into DemoRegion entries, alongside the inherited
 * status and error.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class GetDemoAccountAvailableRegionsResponse : Response
	{
		[JsonProperty("cities")]
		public List<DemoRegion> Regions { get; set; }
	}
}
