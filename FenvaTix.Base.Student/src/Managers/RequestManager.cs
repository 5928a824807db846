/*
 * Sends requests to the student service as posted forms and returns the parsed replies. Each
 * public method copies fields from its request model into a string dictionary of form parameters
 * and passes it, with an endpoint name, to the private Request method. Request adds the stored
 * session id except for the login and password-reset endpoints, posts the form, logs the raw body,
 * throws on a non-success status and deserializes the JSON into the expected response type. One
 * HttpClient is created per instance and reused for all its calls, so the timeout set in the
 * constructor applies to each of them.
 */
using FenvaTix.Base.Student.Models.ServiceAccess;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace FenvaTix.Base.Student.Managers
{
	public class RequestManager
	{
		/// <summary>
		/// Created once in a constructor and shared by every call on this instance; its timeout
		/// cannot change afterwards.
		/// </summary>
		private HttpClient _Client { get; }

		/// <summary>
		/// Defaults to a 30-second timeout per request.
		/// </summary>
		public RequestManager()
		{
			_Client = new HttpClient()
			{
				Timeout = TimeSpan.FromSeconds(30)
			};
		}
		public RequestManager(TimeSpan timeout)
		{
			_Client = new HttpClient()
			{
				Timeout = timeout
			};
		}

		public async Task<GetStartupDataResponse> GetStartupData(GetStartupDataRequest request)
		{
			// push_token is always sent, and always as an empty string.
			Dictionary<string, string> parameters = new Dictionary<string, string>()
			{
				{ "version", request.Version },
				{ "os_version", request.OSVersion },
				{ "device_type", request.DeviceType },
				{ "model_type", request.ModelType },
				{ "manufacturer", request.Manufacturer },
				{ "push_token", string.Empty }
			};

			var response = await Request<GetStartupDataResponse>("praxisstats", parameters);

			return response;
		}
		public async Task<Response> SetLanguage(SetLanguageRequest request)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>()
			{
				{ "lang", request.Language }
			};

			var response = await Request<Response>("savelanguage", parameters);

			return response;
		}
		public async Task<GetListsResponse> GetLists()
		{
			var response = await Request<GetListsResponse>("getstudentcards");

			return response;
		}
		public async Task<GetTestsResponse> GetTests()
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>()
			{
				{ "include_questions", "1" }
			};

			var response = await Request<GetTestsResponse>("praxisexams", parameters);

			return response;
		}
		public async Task<Response> SaveTestResult(SaveTestResultRequest request)
		{
			// Both counts are sent as decimal strings, for example 27 correct and 3 wrong become
			// "27" and "3".
			var parameters = new Dictionary<string, string>()
			{
				{ "exam_id", request.TestId },
				{ "num_correct", request.CorrectAnswersCount.ToString() },
				{ "num_wrong", request.WrongAnswersCount.ToString() },
				{ "time", request.Timestamp.ToString() },
				{ "source", request.DeviceType }
			};

			// The exam payload is optional. When TestResult is null the key is left out entirely;
			// otherwise the whole object is embedded as one JSON string inside a single form
			// field.
			if (request.TestResult != null)
			{
				parameters.Add("exam", JsonConvert.SerializeObject(request.TestResult));
			}

			var response = await Request<Response>("praxissaveexam", parameters);

			return response;
		}
		public async Task<Response> SaveTestProgress(SaveTestProgressRequest request)
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "exam_id", request.TestId },
				{ "question_index", request.Progress.ToString() }
			};

			var response = await Request<Response>("praxisexamsaveprogress", parameters);

			return response;
		}
		public async Task<Response> CreateReport(CreateReportRequest request)
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "report", request.ReportType },
				{ "type", request.ReportItemType },
				{ "id", request.Id },
				{ "note", request.Note }
			};

			var response = await Request<Response>("report", parameters);

			return response;
		}
		public async Task<GetBasicTasksResponse> GetBasicTasks()
		{
			var response = await Request<GetBasicTasksResponse>("maneuvers");

			return response;
		}
		/// <summary>
		/// Uses the same endpoint and response type as GetBasicTasks; the only difference is the
		/// theory=1 parameter.
		/// </summary>
		public async Task<GetBasicTasksResponse> GetLessons()
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "theory", "1" }
			};
			var response = await Request<GetBasicTasksResponse>("maneuvers", parameters);

			return response;
		}
		public async Task<Response> VideoSeen(VideoSeenRequest request)
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "seen", request.ListItemId }
			};
			var response = await Request<Response>("videoseen", parameters);

			return response;
		}
		public async Task<GetAvailableRegionsResponse> GetAvailableRegions()
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "include_tech", "1" },
				{ "include_sizes", "1" }
			};

			var response = await Request<GetAvailableRegionsResponse>("praxissetlocation", parameters);

			return response;
		}
		/// <summary>
		/// Posts to the same endpoint as GetAvailableRegions, but with different parameters. The
		/// region list goes as a JSON string in the id field, together with removeunused=1.
		/// </summary>
		public async Task<Response> SetAvailableRegions(SetAvailableRegionsRequest request)
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "id", JsonConvert.SerializeObject(request.Regions) },
				{ "removeunused", "1" }
			};

			var response = await Request<Response>("praxissetlocation", parameters);

			return response;
		}
		public async Task<GetDemoAccountAvailableRegionsResponse> GetDemoAccountAvailableRegions(GetDemoAccountAvailableRegionsRequest request)
		{
			var parameters = new Dictionary<string, string>();

			// A non-empty token replaces the user/password pair, so only one kind of credential is
			// sent.
			if (!string.IsNullOrEmpty(request.Token))
			{
				parameters.Add("token", request.Token);
			}
			else
			{
				parameters.Add("user", request.User);
				parameters.Add("password", request.Password);
			}

			// Location is chosen in order: a non-empty zip code first, otherwise coordinates, but
			// only when latitude and longitude are both set. If neither applies, no location
			// parameter is sent.
			if (!string.IsNullOrEmpty(request.ZipCode))
			{
				parameters.Add("zip", request.ZipCode);
			}
			else if (request.Latitude != null)
			{
				if (request.Longitude != null)
				{
					// Invariant culture keeps the decimal point, so 47.5 is sent as "47.5"
					// whatever the device culture.
					parameters.Add("lat", request.Latitude.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
					parameters.Add("lon", request.Longitude.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}

			var response = await Request<GetDemoAccountAvailableRegionsResponse>("praxisdemocities", parameters);

			return response;
		}
		public async Task<Response> SetDemoAccountRegion(SetDemoAccountRegionRequest request)
		{
			var parameters = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(request.Token))
			{
				parameters.Add("token", request.Token);
			}
			else
			{
				parameters.Add("user", request.User);
				parameters.Add("password", request.Password);
			}
			// city_id is added in both credential cases.
			parameters.Add("city_id", request.RegionId);

			var response = await Request<Response>("praxisdemosetcity", parameters);

			return response;
		}
		public async Task<Response> SetDemoAccountSchool(SetDemoAccountSchoolRequest request)
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "name", request.Name }
			};

			var response = await Request<Response>("praxisschoolname", parameters);

			return response;
		}
		public async Task<LoginResponse> Login(LoginRequest request)
		{
			var parameters = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(request.Token))
			{
				parameters.Add("token", request.Token);
			}
			else
			{
				parameters.Add("email", request.Email);
				parameters.Add("password", request.Password);
			}

			// The configured site key goes with every login, whichever credentials are used.
			parameters.Add("site", ConfigManager.Instance.ServiceSiteKey);

			var response = await Request<LoginResponse>("praxislogin", parameters);

			return response;
		}
		public async Task<Response> Logout()
		{
			var response = await Request<Response>("praxislogout");

			return response;
		}
		public async Task<Response> ResetPassword(ResetPasswordRequest request)
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "email", request.Email }
			};

			var response = await Request<Response>("pwreset", parameters);

			return response;
		}
		public async Task<Response> RegisterAccount(RegisterRequest request)
		{
			// IsAddOn is sent as "1" or "0".
			var parameters = new Dictionary<string, string>()
			{
				{ "regcode", request.SerialNumber },
				{ "schoolcode", request.DrivingSchoolCode },
				{ "addon", request.IsAddOn ? "1" : "0" }
			};

			var response = await Request<Response>("regcode", parameters);

			return response;
		}
		public async Task<Response> CreateAccount(CreateAccountRequest request)
		{
			var parameters = new Dictionary<string, string>()
			{
				{ "regcode", request.SerialNumber },
				{ "schoolcode", request.DrivingSchoolCode },
				{ "firstname", request.FirstName },
				{ "lastname", request.LastName },
				{ "email", request.Email },
				{ "password", request.Password }
			};

			var response = await Request<Response>("register", parameters);

			return response;
		}

		/// <summary>
		/// Overload for endpoints without parameters. It passes a fresh dictionary so that
		/// session_id can still be added to it.
		/// </summary>
		private async Task<T> Request<T>(string path) where T : Response
		{
			return await Request<T>(path, new Dictionary<string, string>());
		}
		/// <summary>
		/// Adds session_id to the caller's dictionary. Callers must not already include that key,
		/// because Dictionary.Add throws on a duplicate.
		/// </summary>
		private async Task<T> Request<T>(string path, Dictionary<string, string> parameters) where T : Response
		{
			// praxislogin and pwreset are sent without a session id. Every other path gets one
			// only when session data exists and its id is non-empty; otherwise the call goes out
			// without it.
			if (path != "praxislogin" && path != "pwreset")
			{
				if (!string.IsNullOrEmpty(Session.SessionData.Instance.Data?.SessionId))
				{
					parameters.Add("session_id", Session.SessionData.Instance.Data.SessionId);
				}
			}

			// The URL is plain string concatenation, so the configured base must already end with
			// the separator. For example, a base ending in a slash plus "savelanguage" gives the
			// full endpoint.
			var httpResponse = await _Client.PostAsync(ConfigManager.Instance.ServiceUrlBase + path, new FormUrlEncodedContent(parameters));
			// The body is read and logged before the status check, so error responses are logged
			// too.
			var content = await httpResponse.Content.ReadAsStringAsync();

			LogManager.Log($"http response: {content}");

			// Throws HttpRequestException on a non-success status, so an error body is never
			// deserialized.
			httpResponse.EnsureSuccessStatusCode();

			// A body of JSON null produces a null result rather than a response object.
			return JsonConvert.DeserializeObject<T>(content);
		}
	}
}
