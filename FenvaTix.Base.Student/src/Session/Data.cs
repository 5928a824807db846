/*
 * Mutable per-session state: an identifier, a refresh timestamp, flags recording which prompts or
 * milestones were already shown, stored credentials and optional selection requirements. There is
 * no behaviour here; other code reads and writes these properties directly.
 */
using System.Collections.Generic;

namespace FenvaTix.Base.Student.Session
{
    public class Data
    {
        public string SessionId { get; set; }
        public int RequestsForReview { get; set; }
        public long LastRefresh { get; set; } = 0;
        public bool VideosDownloaded { get; set; }
        public bool HideLessonsDataUsagePopup { get; set; }
        public bool BasicTaskCheckPointInstructionsShown { get; set; }
        public bool TestsPassedShown { get; set; }
        public bool TestsPassedTwiceShown { get; set; }
        public List<string> BasicTasksLicenseClassPassedShown { get; set; }
        /// <summary>
        /// Nullable, so besides true and false it can hold no value at all.
        /// </summary>
        public bool? PushNotificationsEnabled { get; set; }
        public Credentials Credentials { get; set; }
        public bool? RequireRegionSelection { get; set; }
        public bool? RequireLanguageSelection { get; set; }
    }
}
