/*
 * Holds the student app's session state in a lazily created shared instance whose constructor
 * fills it from the data cache. LoadFromCache reads each key in turn, while CreateNewSession
 * builds fresh session data and writes only that back. Abandon drops the instance so the next
 * Instance access rebuilds it from the cache. The progress helpers merge saved test progress with
 * each basic task's own values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Util;
using FenvaTix.Base.Student.Session.Test;

namespace FenvaTix.Base.Student.Session
{
	public class SessionData
	{
		#region Singleton
		private static SessionData _Instance;
		public static SessionData Instance
		{
			get
			{
				return _Instance ?? (_Instance = new SessionData());
			}
		}
		#endregion

		public Data Data { get; set; }

		public GetStartupDataResponse StartupData { get; set; }

		public GetListsResponse Lists { get; set; }

		public GetBasicTasksResponse BasicTasks { get; set; }

        public GetBasicTasksResponse Lessons { get; set; }

		public GetTestsResponse Tests { get; set; }

		public List<SaveTestResultRequest> PendingTestResults { get; set; }

		public List<TestProgress> TestProgresses { get; set; }

		public SessionData()
        {
            // On web the load is started but not waited for, so the constructor returns before the
            // cache reads finish; elsewhere Wait blocks until every key is read.
            if (ConfigManager.Instance.IsWeb)
            {
                LoadFromCache().ConfigureAwait(false);
            }
            else
            {
                LoadFromCache().Wait();
            }
		}

        /// <summary>
        /// Always replaces Instance.Data, not this object's, and writes it to the cache.
        /// Credentials are set only for the FenvaTix and FahrPraxis products. Email wins over token,
        /// and with neither the session has no credentials.
        /// </summary>
        public async Task CreateNewSession(string id, string email = null, string password = null, string token = null, bool requireRegionSelection = true, bool requireLanguageSelection = true, bool? pushNotificationsEnabled = null)
		{
			Instance.Data = new Data
            {
                SessionId = id,
                RequireRegionSelection = requireRegionSelection,
                RequireLanguageSelection = requireLanguageSelection,
                PushNotificationsEnabled = pushNotificationsEnabled
            };
			if (ConfigManager.Instance.ProductType is ProductType.FenvaTix or ProductType.FahrPraxis)
			{
				if (!string.IsNullOrEmpty(email))
				{
					Instance.Data.Credentials = new Credentials 
					{ 
						Email = email,
						Password = password,
					};
				}
                else if (!string.IsNullOrEmpty(token))
                {
                    Instance.Data.Credentials = new Credentials
                    {
                        Token = token,
                    };
                }
			}
			await DataCache.Instance.Store(DataCacheKey.LocalData, Instance.Data);
		}

		public async Task LoadFromCache()
		{
            // An exception from any read ends the sequence: keys already read keep their new
            // values and later ones keep what they held before, which for a new instance is null,
            // so the two lists can stay null too.
            try
            {
                Data = await DataCache.Instance.Load<Data>(DataCacheKey.LocalData);
                StartupData = await DataCache.Instance.Load<GetStartupDataResponse>(DataCacheKey.StartupData);
                Lists = await DataCache.Instance.Load<GetListsResponse>(DataCacheKey.Lists);
                BasicTasks = await DataCache.Instance.Load<GetBasicTasksResponse>(DataCacheKey.BasicTasks);
                Lessons = await DataCache.Instance.Load<GetBasicTasksResponse>(DataCacheKey.Lessons);
                Tests = await DataCache.Instance.Load<GetTestsResponse>(DataCacheKey.Tests);
                // A missing cache entry becomes an empty list so callers can search and add
                // without null checks.
                PendingTestResults = await DataCache.Instance.Load<List<SaveTestResultRequest>>(DataCacheKey.PendingTestResults) ?? new List<SaveTestResultRequest>();
                TestProgresses = await DataCache.Instance.Load<List<TestProgress>>(DataCacheKey.TestProgresses) ?? new List<TestProgress>();
                LogManager.Log(nameof(SessionData) + " loaded from cache");
            }
            catch (Exception ex)
            {
                LogManager.Log(nameof(SessionData) + "." + nameof(LoadFromCache) + " Exception: " + ex.Message);
            }
        }

		public void Abandon()
        {
            // Objects already holding the old instance keep it; only later Instance reads get a
            // new one.
            _Instance = null;
        }

        /// <summary>
        /// A null anywhere in either chain makes the comparison false.
        /// </summary>
        public bool HasBasicTasks => StartupData?.Settings?.HasBasicTasks == true && BasicTasks?.LicenseClasses?.Count > 0;

        public int GetBasicTaskProgress(BasicTask test)
        {
            // Saved progress for the same test id takes precedence over the task's own Progress.
            var leftOverProgress = TestProgresses.FirstOrDefault(x => x.TestId == test.Id);
            var questionCount = test.Questions.IgnoreEmptyQuestions().Count;
            int progress = leftOverProgress?.Progress ?? test.Progress;
            // Example with 10 non-empty questions: a stored 12 or -1 becomes 0, and if the task is
            // passed that 0 turns into 10, so a passed task shows as complete.
            if (progress < 0 || progress > questionCount)
            {
                progress = 0;
            }
            if (test.Passed && progress == 0)
            {
                progress = questionCount;
            }
            return progress;
        }
        public double GetBasicTaskProgressPercent(BasicTask test)
        {
            var questionCount = test.Questions.IgnoreEmptyQuestions().Count;
            // Returns a fraction from 0 to 1, not a percentage: 3 of 12 questions gives 0.25; with
            // no questions it returns 0 instead of dividing by zero.
            if (questionCount > 0)
            {
                return GetBasicTaskProgress(test) / (double)questionCount;
            }
            return 0;
        }
        /// <summary>
        /// Only the first license class is checked.
        /// </summary>
        public bool HasLessons => Lessons?.LicenseClasses?.FirstOrDefault()?.Tasks.Count > 0;
    }
}
