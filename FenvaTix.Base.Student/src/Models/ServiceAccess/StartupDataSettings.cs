/*
 * Feature switches from startup data; "maneuvers_enabled" fills HasBasicTasks and "languages"
 * fills HasForeignLanguages as booleans.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class StartupDataSettings
	{
		[JsonProperty("allow_location_change")]
		public bool AllowLocationChange { get; set; }

		[JsonProperty("maneuvers_enabled")]
		public bool HasBasicTasks { get; set; }

		[JsonProperty("languages")]
		public bool HasForeignLanguages { get; set; }
	}
}
