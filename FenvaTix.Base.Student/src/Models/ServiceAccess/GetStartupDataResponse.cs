/*
 * Startup payload with settings, user, driving school and per-test pass and fail counts;
 * RequestHelper stops loading when its inherited Status is "112".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenvaTix.Base.Student.Models.ServiceAccess
{
	public class GetStartupDataResponse : Response
	{
		[JsonProperty("settings")]
		public StartupDataSettings Settings { get; set; }

		[JsonProperty("user")]
		public User User { get; set; }

		[JsonProperty("drivingschool")]
		public DrivingSchool DrivingSchool { get; set; }

		[JsonProperty("exams")]
		public List<TestStatistic> TestStatistics { get; set; }
	}
}
