/*
 * Response whose JSON "cards" array deserializes into List entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class GetListsResponse : Response
	{
		[JsonProperty("cards")]
		public List<List> Lists { get; set; }
	}
}
