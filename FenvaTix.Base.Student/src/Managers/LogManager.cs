/*
 * Static logging entry point that RequestHelper calls with progress and failure messages.
 */
using System;

namespace FenvaTix.Base.Student.Managers
{
	public static class LogManager
	{
		public static void Log(String message)
		{
			
		}
	}
}
