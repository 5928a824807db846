/*
 * Video reference with a URL, a thumbnail URL and a file size, read from JSON "url", "thumb" and
 * "size".
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class Video
	{
		[JsonProperty("url")]
		public string VideoUrl { get; set; }

		[JsonProperty("thumb")]
		public string ThumbnailUrl { get; set; }
        
		[JsonProperty("size")]
		public long VideoFileSize { get; set; }
	}
}
