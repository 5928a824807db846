namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// Region choice for a demo account, identified by token or user and password.
	/// </summary>
	public class SetDemoAccountRegionRequest
	{
		public string Token { get; set; }

		public string User { get; set; }

		public string Password { get; set; }

		public string RegionId { get; set; }
	}
}
