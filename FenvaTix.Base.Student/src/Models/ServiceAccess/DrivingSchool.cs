using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// Driving school of the user, read from the "drivingschool" key.
	/// </summary>
	public class DrivingSchool
	{
		[JsonProperty("logo")]
		public string LogoUrl { get; set; }
	}
}
