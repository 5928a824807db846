/*
 * Preference key names; SessionId is the only member, with value 0.
 */
namespace FenvaTix.Base.Student.Util
{
	public enum PreferenceKeys
	{
		SessionId
	}
}
