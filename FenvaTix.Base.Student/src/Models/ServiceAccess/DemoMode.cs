/*
 * Account modes for demo handling; None is the zero default.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public enum DemoMode
	{
		None = 0,

		DemoAccount = 1,
		StudentAccount = 2
	}
}
