/*
 * One test question whose text is read from JSON "question", with answer texts, boolean solutions,
 * a checkpoint flag and an optional video URL, thumbnail and file size.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class Question
	{
		[JsonProperty("id")]
		public string Id { get; set; }
		
		[JsonProperty("question")]
		public string Title { get; set; }

		[JsonProperty("answers")]
		public List<string> Answers { get; set; }

		[JsonProperty("solutions")]
		public List<bool> Solutions { get; set; }

		[JsonProperty("checkpoint")]
		public bool IsCheckPoint { get; set; }
		
		[JsonProperty("video_url")]
		public string VideoUrl { get; set; }
		
		[JsonProperty("video_thumb")]
		public string ThumbnailUrl { get; set; }
		
		[JsonProperty("video_size")]
		public long VideoFileSize { get; set; }
	}
}
