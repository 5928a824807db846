/*
 * Test as deserialized from the service: id, name, questions, region and a "playable" flag stored
 * as IsAvailable; BasicTask extends it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class Test
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("questions")]
		public List<Question> Questions { get; set; }

		[JsonProperty("region")]
		public Region Region { get; set; }

		[JsonProperty("playable")]
		public bool IsAvailable { get; set; }
	}
}
