/*
 * Extension helpers that combine server data with pending local test results held in SessionData,
 * and that store responses in DataCache. Pass and fail counts add unsent local results to counts
 * from the startup statistics, so the status reflects work not yet uploaded.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace FenvaTix.Base.Student.Util
{
    public static class Extensions
    {
        public static void Store(this Response response, DataCacheKey dataCacheKey)
        {
            DataCache.Instance.Store(dataCacheKey, response);
        }

        /// <summary>
        /// A task counts as passed if the server says so or a pending result for it has no wrong
        /// answers.
        /// </summary>
        public static bool GetIsPassed(this BasicTask basicTask)
        {
            if (!basicTask.Passed && SessionData.Instance.PendingTestResults?.Any(x => x.TestId == basicTask.Id && x.WrongAnswersCount == 0) == true)
                return true;

            return basicTask.Passed;
        }

        /// <summary>
        /// Takes the first comma-separated part, then its first slash-separated part, lowercased;
        /// e.g. "B/BE,C" gives "b".
        /// </summary>
        public static string GetShortName(this BasicTasksLicenseClass licenseClass)
        {
            if (!string.IsNullOrEmpty(licenseClass?.LicenseClass))
                return licenseClass?.LicenseClass?.Split(',')?.FirstOrDefault()?.Split('/')?.FirstOrDefault()?.ToLower() ?? string.Empty;

            return string.Empty;
        }

        /// <summary>
        /// Keeps only questions with at least one non-blank answer text.
        /// </summary>
        public static List<Question> IgnoreEmptyQuestions(this List<Question> questions)
        {
            return questions.Where(x => x.Answers.Any(y => !string.IsNullOrWhiteSpace(y))).ToList();
        }

        /// <summary>
        /// E.g. 2 pending error-free results plus a stored PassedCount of 3 gives 5.
        /// </summary>
        public static int GetPassedCount(this Test test) =>
            (SessionData.Instance.PendingTestResults?.Count(x => x.TestId == test.Id && x.WrongAnswersCount == 0) ?? 0) + (SessionData.Instance.StartupData?.TestStatistics?.FirstOrDefault(x => x.Id == test.Id)?.PassedCount ?? 0);

        public static bool GetIsPassed(this Test test) =>
            GetPassedCount(test) > 0;

        public static int GetFailedCount(this Test test) =>
            (SessionData.Instance.PendingTestResults?.Count(x => x.TestId == test.Id && x.WrongAnswersCount > 0) ?? 0) + (SessionData.Instance.StartupData?.TestStatistics?.FirstOrDefault(x => x.Id == test.Id)?.FailedCount ?? 0);

        /// <summary>
        /// Failed only when there is no pass at all, so one pass outweighs any number of failures.
        /// </summary>
        public static bool GetIsFailed(this Test test) =>
            GetPassedCount(test) == 0 && GetFailedCount(test) > 0;

        /// <summary>
        /// Unseen means no pending result and no statistics entry with a nonzero pass or fail
        /// count.
        /// </summary>
        public static bool GetIsUnseen(this Test test) =>
            SessionData.Instance.PendingTestResults?.Any(x => x.TestId == test.Id) != true && SessionData.Instance.StartupData?.TestStatistics?.Any(x => x.Id == test.Id && (x.PassedCount > 0 || x.FailedCount > 0)) != true;
    }
}
