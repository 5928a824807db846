/*
 * Response whose JSON "locations" array deserializes into AvailableRegion entries, alongside the
 * inherited status and error.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class GetAvailableRegionsResponse : Response
	{
		[JsonProperty("locations")]
		public List<AvailableRegion> AvailableRegions { get; set; }
	}
}
