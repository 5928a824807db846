/*
 * Account profile from startup data: names, email, photo URL, language, a OneSignal authentication
 * hash and demo mode details, each read from its lowercase JSON key.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class User
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("firstname")]
		public string FirstName { get; set; }

		[JsonProperty("lastname")]
		public string LastName { get; set; }

		[JsonProperty("email")]
		public string EmailAddress { get; set; }

		[JsonProperty("photo")]
		public string PhotoUrl { get; set; }

		[JsonProperty("onesignal_auth_hash")]
		public string OneSignalAuthHash { get; set; }

		[JsonProperty("language")]
		public string Language { get; set; }

		[JsonProperty("demo")]
		public DemoMode DemoMode { get; set; }
	}
}
