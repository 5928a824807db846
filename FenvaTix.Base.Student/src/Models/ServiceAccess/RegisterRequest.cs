/*
 * Registration payload with a serial number, a driving school code and an add-on flag.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class RegisterRequest
	{
		public string SerialNumber { get; set; }

		public string DrivingSchoolCode { get; set; }

		public bool IsAddOn { get; set; }
	}
}
