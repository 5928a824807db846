/*
 * Bindable demo region entry with an id, a name and a distance in meters. DistanceText fills a
 * localized template with that distance on each read, and IsSelected reports its changes to
 * listeners.
 */
using FenvaTix.Base.Student.Managers;
using System.ComponentModel;

namespace FenvaTix.Base.Student.Session.Demo
{
    public class DemoRegion : INotifyPropertyChanged
    {
        private bool _IsSelected;

        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Distance in meter
        /// </summary>
        public int Distance { get; set; }

        /// <summary>
        /// Distance as formatted text
        /// </summary>
        public string DistanceText => string.Format(StringTableManager.Instance.GetText("DC3_Demo_Region_Detail_DIstance"), Distance);

        /// <summary>
        /// Is the region selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // Unlike the guarded setters in the other session items, this raises
                // PropertyChanged on every assignment, even when the value is unchanged, so
                // reselecting a selected region still notifies listeners.
                _IsSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        #region Event handler

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event handler
    }
}
