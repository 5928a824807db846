/*
 * Holds one basic task as a bindable item. It has plain data (id, title, image, question count)
 * plus two flags and a progress value that raise PropertyChanged when they change. The question
 * count drives two read-only values, HasQuestions and the localized QuestionsText. Both are
 * recomputed on each read and raise no change event, so changing Questions does not refresh a
 * bound view.
 */
using FenvaTix.Base.Student.Managers;
using System;
using System.ComponentModel;

namespace FenvaTix.Base.Student.Session.BasicTasks
{
    public class BasicTask : INotifyPropertyChanged
    {
        private bool _IsSelected;
        private bool _IsCompleted;
        /// <summary>
        /// Meant to hold a fraction from 0 to 1, but the Progress setter stores any double without
        /// clamping.
        /// </summary>
        private double _Progress;

        /// <summary>
        /// Basic task id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The amount of questions
        /// </summary>
        public int Questions { get; set; }

        /// <summary>
        /// Has the task questions
        /// </summary>
        public bool HasQuestions
        {
            get
            {
                return Questions > 0;
            }
        }

        /// <summary>
        /// Image
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// The questions as text
        /// </summary>
        public string QuestionsText
        {
            get
            {
                // With zero or a negative Questions there is nothing to count, so callers get null
                // rather than a template filled with that number.
                if (!HasQuestions)
                {
                    return null;
                }
                // The count is the only format argument passed to the localized template.
                return string.Format(StringTableManager.Instance.GetText("DC3_Test_Questions"), Questions);
            }
        }

        /// <summary>
        /// Is the basic task selected by the user
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // Raising only on an actual change keeps bound views from refreshing when the same
                // value is set again; IsCompleted and Progress follow the same pattern.
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        /// <summary>
        /// Is the basic task completed
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return _IsCompleted;
            }
            set
            {
                if (_IsCompleted != value)
                {
                    _IsCompleted = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
                }
            }
        }

        /// <summary>
        /// Progress between 0 and 1
        /// </summary>
        public double Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                if (_Progress != value)
                {
                    _Progress = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
                }
            }
        }

        #region Event handler

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event handler
    }
}
