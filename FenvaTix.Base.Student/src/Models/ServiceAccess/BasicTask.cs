/*
 * Extends Test with pass state, progress and detail video fields for each basic task, and inherits
 * id, name, questions, region and availability.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class BasicTask : Test
	{
		[JsonProperty("passed")]
		public bool Passed { get; set; }

		[JsonProperty("detail_video_id")]
		public string DetailVideoId { get; set; }

		[JsonProperty("detail_video")]
		public string DetailVideoUrl { get; set; }

		[JsonProperty("detail_video_thumb")]
		public string DetailThumbnailUrl { get; set; }

		[JsonProperty("detail_video_size")]
		public long DetailVideoFileSize { get; set; }

		[JsonProperty("progress")]
		public int Progress { get; set; }
		
		/// <summary>
		/// The JSON key "icon" fills this property.
		/// </summary>
		[JsonProperty("icon")]
		public string Group { get; set; }
		
		[JsonProperty("task_image")]
		public string Image { get; set; }
	}
}
