/*
 * Represents one selectable answer of a test question, where setting Checked notifies bound views
 * and IsCorrect compares the choice with the solution.
 */
using System.ComponentModel;

namespace FenvaTix.Base.Student.Session.Test
{
	public class Answer : INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;

        bool _Checked;
        public bool Checked
        {
            get { return _Checked; }
            set
            {
                _Checked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Checked)));
            }
        }

		public string Title { get; set; }

		public bool Solution { get; set; }

		/// <summary>
		/// An unchecked wrong answer also counts as correct.
		/// </summary>
		public bool IsCorrect => Solution == Checked;

        public int Index { get; set; }
	}
}
