using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;

namespace FenvaTix.Base.Student.Session.Demo
{
	public class DemoAccount
	{
		public string User { get; set; }
		public string Password { get; set; }
		public string Token { get; set; }

		public List<DemoRegion> Regions { get; set; }

        /// <summary>
        /// Consulta y almacena las regiones de la cuenta demo del CD-VAL-001
        /// </summary>
        /// <param name="latitude">Latitud de la ubicación actual del usuario</param>
        /// <param name="longitude">Longitud de la ubicación actual del usuario</param>
		public async Task<string> QueryRegions(double latitude, double longitude)
		{
			return await QueryRegions(latitude, longitude, null);
		}

        /// <summary>
        /// Consulta y almacena las regiones de la cuenta demo del CD-VAL-001
        /// </summary>
        /// <param name="zip">Código postal de la ubicación actual del usuario</param>
		public async Task<string> QueryRegions(string zip)
		{
			return await QueryRegions(null, null, zip);
		}

        /// <summary>
        /// Consulta y almacena las regiones de la cuenta demo del CD-VAL-001
        /// </summary>
        /// <param name="latitude">Latitud de la ubicación actual del usuario</param>
        /// <param name="longitude">Longitud de la ubicación actual del usuario</param>
        /// <param name="zip">Código postal de la ubicación actual del usuario</param>
        private async Task<string> QueryRegions(double? latitude, double? longitude, string zip)
		{
			// Null means success; callers treat any non-null value as the localized error text to
			// show.
			string rtn = null;

			try
			{
				// The zip overload passes null coordinates and the location overload passes a null
				// zip, so the request carries only one kind of location.
				GetDemoAccountAvailableRegionsResponse response = await new RequestManager().GetDemoAccountAvailableRegions(new GetDemoAccountAvailableRegionsRequest()
				{
                    User = User,
                    Password = Password,
                    Token = Token,
                    ZipCode = zip,
                    Latitude = latitude,
                    Longitude = longitude
				});

				// Only status "100" counts as success; any other code is formatted into the error
				// text.
				if(response.Status == "100")
				{
					// Regions is replaced only on success, so a failed query leaves the previous
					// list untouched.
					Regions = new List<DemoRegion>();

					// Server regions are copied into this namespace's DemoRegion, keeping Id, Name
					// and Distance.
					foreach(FenvaTix.Base.Student.Models.ServiceAccess.DemoRegion region in response.Regions)
					{
						Regions.Add(new DemoRegion()
						{
							Id = region.Id,
							Name = region.Name,
							Distance = region.Distance
						});
					}
				}
				else
				{
					rtn = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), response.Status);
				}
			}
			catch(Exception ex)
			{
				// Any exception, including a null response, becomes the same error text with the
				// exception message.
				rtn = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), ex.Message);
			}

			return rtn;
		}
    }
}
