namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// New account for a validated serial number and driving school code.
	/// </summary>
	public class CreateAccountRequest
	{
		public string SerialNumber { get; set; }

		public string DrivingSchoolCode { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Email { get; set; }

		public string Password { get; set; }
	}
}
