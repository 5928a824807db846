/*
 * Region entry deserialized from the regions response; its JSON keys differ from its property
 * names, as "activated" maps to IsSelected and "bytes" to DownloadFileSize.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class AvailableRegion
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("activated")]
		public bool IsSelected { get; set; }
        
		[JsonProperty("tech")]
		public bool IsTechPackage { get; set; }
		
		[JsonProperty("bytes")]
		public long DownloadFileSize { get; set; }
	}
}
