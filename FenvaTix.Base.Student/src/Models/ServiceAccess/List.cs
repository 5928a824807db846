/*
 * Named list with its region read from JSON "city", its groups, and a "show_map" flag mapped to
 * HasMap; GetListsResponse holds these under "cards".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class List
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("city")]
		public Region Region { get; set; }

		[JsonProperty("groups")]
		public List<Group> Groups { get; set; }

		[JsonProperty("show_map")]
		public bool HasMap { get; set; }
	}
}
