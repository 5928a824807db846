/*
 * Payload carrying the chosen regions as a list of strings.
 */
using System.Collections.Generic;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class SetAvailableRegionsRequest
	{
		public List<string> Regions { get; set; }
	}
}
