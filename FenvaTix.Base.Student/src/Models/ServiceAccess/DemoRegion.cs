using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// Demo-account region as the service returns it; the distance is in meters.
	/// </summary>
	public class DemoRegion
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("distance")]
		public int Distance { get; set; }
	}
}
