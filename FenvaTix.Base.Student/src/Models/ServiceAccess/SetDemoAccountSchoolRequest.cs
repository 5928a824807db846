/*
 * Payload carrying a driving school name for a demo account.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class SetDemoAccountSchoolRequest
	{
		public string Name { get; set; }
	}
}
