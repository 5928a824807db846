/*
 * List entry as deserialized from the service: identity, a map position read from "geo", seen and
 * playable flags, and optional homework, rating and video.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class Item
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("geo")]
		public Point Point { get; set; }

		[JsonProperty("seen")]
		public bool Seen { get; set; }

		[JsonProperty("homework")]
		public Homework Homework { get; set; }

		[JsonProperty("rating")]
		public Rating Rating { get; set; }

		[JsonProperty("playable")]
		public bool IsPlayable { get; set; }

		[JsonProperty("video")]
		public Video Video { get; set; }
	}
}
