namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// Demo-account region query by token or user and password, near a zip code or coordinates.
	/// </summary>
	public class GetDemoAccountAvailableRegionsRequest
	{
		public string User { get; set; }

		public string Password { get; set; }

		public string Token { get; set; }

		public string ZipCode { get; set; }

		public double? Latitude { get; set; }

		public double? Longitude { get; set; }
	}
}
