/*
 * Describes one downloadable entry on the profile screen (a region, a tech package, basic tasks or
 * video lessons) and derives its display state from download counters. RemainingFileSize and
 * IsDownloadStarted are the stored inputs whose setters raise change events for the derived
 * FormattedSize and ShowDownloadCompleted, so a bound view refreshes them. Selection is compared
 * against a preselected value to detect a change. IsEnabled is worked out from the session's
 * startup settings on every read.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Util;
using System;
using System.ComponentModel;

namespace FenvaTix.Base.Student.Session.Profile
{
    public class AvailableRegion : INotifyPropertyChanged
    {
        /// <summary>
        /// BasicTasks and VideoLessons entries are never enabled, whatever the settings say (see
        /// IsEnabled).
        /// </summary>
        public enum AvailableRegionType
        {
            Region,
            TechPackage,
            BasicTasks,
            VideoLessons
        }

        private long _RemainingFileSize;
        private bool _IsDownloadStarted;
        private bool _IsVisible;

        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Download size in bytes
        /// </summary>
        public long DownloadFileSize { get; set; }

        /// <summary>
        /// Remaining file size in bytes
        /// </summary>
        public long RemainingFileSize
        {
            get { return _RemainingFileSize; }
            set
            {
                if (_RemainingFileSize != value)
                {
                    _RemainingFileSize = value;

                    // ShowDownloadCompleted is announced only when the remaining size reaches zero
                    // or below. A later change back above zero updates FormattedSize but raises no
                    // event for ShowDownloadCompleted.
                    if (IsDownloadCompleted)
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowDownloadCompleted)));
                    }

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FormattedSize)));
                }
            }
        }

        /// <summary>
        /// Is the download started
        /// </summary>
        public bool IsDownloadStarted
        {
            get { return _IsDownloadStarted; }
            set
            {
                if (_IsDownloadStarted != value)
                {
                    _IsDownloadStarted = value;

                    // Starting or stopping changes which FormattedSize branch applies and whether
                    // ShowDownloadCompleted can be true, so both are announced again.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FormattedSize)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowDownloadCompleted)));
                }
            }
        }

        /// <summary>
        /// Is the downlaod complete
        /// </summary>
        public bool IsDownloadCompleted
        {
            // Zero or a negative value counts as done, so a new instance whose RemainingFileSize
            // was never set (default 0) already reports completed.
            get { return RemainingFileSize <= 0; }
        }

        /// <summary>
        /// Show the download completed label
        /// </summary>
        public bool ShowDownloadCompleted { get => IsDownloadStarted && IsDownloadCompleted; }

        /// <summary>
        /// Is the region the pre selected region
        /// </summary>
        public bool IsPreSelected { get; set; }

        /// <summary>
        /// Is the selection changed
        /// </summary>
        public bool IsSelectionChanged { get => !(IsSelected == IsPreSelected); }

        /// <summary>
        /// Is the region the selected region
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Is the region visible
        /// </summary>
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
                }
            }
        }

        /// <summary>
        /// Is the region enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                var startupData = SessionData.Instance.StartupData;
                // The comparison "!= false" is true when the startup data or its settings are
                // missing, so an entry is turned off only by an explicit false or by its type.
                return startupData?.Settings?.AllowLocationChange != false && Type != AvailableRegionType.BasicTasks && Type != AvailableRegionType.VideoLessons;
            }
        }

        /// <summary>
        /// Formatted file size
        /// </summary>
        public string FormattedSize
        {
            get
            {
                // The order of checks matters: a completed download shows the full
                // DownloadFileSize even if it was never started. For example, with
                // DownloadFileSize 1000 and RemainingFileSize 400, a started download shows the
                // remaining template with 400, and an unstarted one shows only the formatted 400.
                if (IsDownloadCompleted)
                {
                    return string.Format(StringTableManager.Instance.GetText("DC3_Region_Downloaded"), Helpers.GetFormattedSize(DownloadFileSize));
                }

                if (IsDownloadStarted)
                {
                    return string.Format(StringTableManager.Instance.GetText("DC3_Region_Download_Remaining"), Helpers.GetFormattedSize(RemainingFileSize));
                }

                return Helpers.GetFormattedSize(RemainingFileSize);
            }
        }

        /// <summary>
        /// Region type
        /// </summary>
        public AvailableRegionType Type { get; set; }

        #region Event handler

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event handler
    }
}
