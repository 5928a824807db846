/*
 * Password-reset payload carrying only the account's email address.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class ResetPasswordRequest
	{
		public string Email { get; set; }
	}
}
