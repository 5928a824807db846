/*
 * Payload carrying a single language string for the account.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class SetLanguageRequest
	{
		public string Language { get; set; }
	}
}
