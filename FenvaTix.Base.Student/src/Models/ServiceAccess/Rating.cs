/*
 * Rating levels with fixed numbers: None 0, Yellow 1, Undefined 2, Green 3.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public enum Rating
	{
        None = 0,

		Yellow = 1,

		Undefined = 2,

		Green = 3
	}
}
