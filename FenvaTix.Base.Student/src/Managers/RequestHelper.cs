/*
 * Coordinates startup downloads and the resending of queued test results, with platform subclasses
 * supplying the startup request and the device type. LoadStartupData fetches startup data first,
 * then runs four more downloads in parallel, caching each response under its key, and finally has
 * SessionData reload from that cache. SendPendingTestResults sends and removes queued results one
 * at a time, saving the list after each one.
 */
using System;
using System.Threading.Tasks;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;

namespace FenvaTix.Base.Student.Managers
{
	public abstract class RequestHelper
	{
		public static RequestHelper Instance;

		public abstract GetStartupDataRequest GetStartupDataRequest();

		public abstract string GetDeviceType();
		
		/// <summary>
		/// Returns false only when the startup response status is "112"; every other outcome,
		/// including caught failures, returns true.
		/// </summary>
		public async Task<bool> LoadStartupData()
		{
			try
			{
				// Stamps and saves the local data before any network call, so it is stored even if
				// every fetch fails.
				SessionData.Instance.Data.LastRefresh = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				await DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Instance.Data);
				
				LogManager.Log("Will load StartupData");
				try
				{
					var startupDataResponse = await new RequestManager().GetStartupData(GetStartupDataRequest());
					if (startupDataResponse?.Status == "112")
						return false;

					startupDataResponse.Store(DataCacheKey.StartupData);
				}
				catch (Exception e)
				{
					LogManager.Log("LoadStartupData StartupData failed: " + e.Message);
				}

				// Each download catches its own exception, so one failing download does not stop
				// the others or the cache reload.
				Task[] tasks = new[]
				{
					Task.Run(async () =>
					{
						LogManager.Log("Will load Lists");
						try
						{
							var listsResponse = await new RequestManager().GetLists();
							listsResponse.Store(DataCacheKey.Lists);
						}
						catch (Exception e)
						{
							LogManager.Log("LoadStartupData Lists failed: " + e.Message);
						}
					}),
					Task.Run(async () =>
					{
						LogManager.Log("Will load Tests");
						try
						{
							var testsResponse = await new RequestManager().GetTests();
							testsResponse.Store(DataCacheKey.Tests);
						}
						catch (Exception e)
						{
							LogManager.Log("LoadStartupData Tests failed: " + e.Message);
						}
					}),
					Task.Run(async () =>
					{
						if (ConfigManager.Instance.SupportsBasicTasks)
						{
							LogManager.Log("Will load BasicTasks");
							try
							{
								var basicTasksResponse = await new RequestManager().GetBasicTasks();
								basicTasksResponse.Store(DataCacheKey.BasicTasks);
							}
							catch (Exception e)
							{
								LogManager.Log("LoadStartupData BasicTasks failed: " + e.Message);
							}
						}
					}),
					Task.Run(async () =>
					{
						if (ConfigManager.Instance.SupportsLessons)
						{
							LogManager.Log("Will load Lessons");
							try
							{
								var lessonsResponse = await new RequestManager().GetLessons();
								lessonsResponse.Store(DataCacheKey.Lessons);
							}
							catch (Exception e)
							{
								LogManager.Log("LoadStartupData Lessons failed: " + e.Message);
							}
						}
					})
				};

				await Task.WhenAll(tasks);

				// Runs after all stores, so SessionData picks up whatever each task managed to
				// cache.
				await SessionData.Instance.LoadFromCache();
			}
			catch (Exception e)
			{
				LogManager.Log("LoadStartupData failed: " + e.Message);
			}

			return true;
		}
		
		public async Task SendPendingTestResults()
		{
			LogManager.Log("SendPendingTestResults");
			try
			{
				if (SessionData.Instance.PendingTestResults?.Count > 0)
				{
					// Only results older than two minutes are sent: with now at 1000 seconds,
					// fromTimestamp is 880, so a result stamped 800 is sent and one stamped 950
					// waits.
					long fromTimestamp = DateTimeOffset.Now.AddMinutes(-2).ToUnixTimeSeconds();
					
					// Walks backward so RemoveAt does not shift the indices still to visit; saving
					// after each removal keeps the cache matching what was sent if a later send
					// throws.
					for (var i = SessionData.Instance.PendingTestResults.Count - 1; i >= 0; i--)
					{
						var pendingTestResult = SessionData.Instance.PendingTestResults[i];
						if (fromTimestamp > pendingTestResult.Timestamp)
						{
							await new RequestManager().SaveTestResult(pendingTestResult);
							SessionData.Instance.PendingTestResults.RemoveAt(i);
							await DataCache.Instance.Store(DataCacheKey.PendingTestResults, SessionData.Instance.PendingTestResults);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogManager.Log("SendPendingTestResults failed: " + e.Message);
			}
		}
	}
}
