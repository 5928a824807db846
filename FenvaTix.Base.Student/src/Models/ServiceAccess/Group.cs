using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// Group of items inside a list.
	/// </summary>
	public class Group
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("items")]
		public List<Item> Items { get; set; }
	}
}
