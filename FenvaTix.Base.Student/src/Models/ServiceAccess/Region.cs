using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// Region of a test or list; the keys match those of AvailableRegion.
	/// </summary>
	public class Region
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("tech")]
		public bool IsTechPackage { get; set; }
	}
}
