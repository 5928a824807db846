/*
 * Device description sent for startup data; RequestHelper gets it from the platform's
 * GetStartupDataRequest override.
 */
namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class GetStartupDataRequest
	{
		public string Version { get; set; }

		public string OSVersion { get; set; }

		public string DeviceType { get; set; }

		public string ModelType { get; set; }

		public string Manufacturer { get; set; }
	}
}
