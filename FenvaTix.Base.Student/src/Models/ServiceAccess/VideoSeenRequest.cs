/*
 * Payload naming the list item whose video has been seen.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class VideoSeenRequest
	{
		public string ListItemId { get; set; }
	}
}
