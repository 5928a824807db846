/*
 * Homework states, with None as the zero default value.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public enum Homework
	{
        None = 0,

        Open = 1,

		Done = 2
	}
}
