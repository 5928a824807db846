namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	/// <summary>
	/// Login by token, or by e-mail and password.
	/// </summary>
	public class LoginRequest
	{
		public string Token { get; set; }

		public string Email { get; set; }

		public string Password { get; set; }
	}
}
