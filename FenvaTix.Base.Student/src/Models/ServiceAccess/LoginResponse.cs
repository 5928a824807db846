/*
 * Login result carrying the session and user identifiers next to the inherited status and error.
 */
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class LoginResponse : Response
	{
		[JsonProperty("session_id")]
		public string SessionId { get; set; }

		[JsonProperty("user_id")]
		public string UserId { get; set; }
	}
}
