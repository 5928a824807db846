/*
 * Wraps an editor so that the back and submit handlers both drop the editor's focus before raising
 * Back or Success, and Success carries the editor's text.
 */
using System;
using Microsoft.Maui.Controls;

namespace FenvaTix.App.Base.Controls.Popups.Report
{
    public partial class InputView : Microsoft.Maui.Controls.ContentView
    {
        private string _Title;

        public InputView()
        {
            InitializeComponent();
        }

        public string Title{
            get => _Title;
            set {
                _Title = value;
                // Raising the change lets bindings on Title pick up the new value.
                OnPropertyChanged(nameof(Title));
            }
        }

        public void FocusEditor()
        {
            editor.Focus();
        }

        public void UnfocusEditor()
        {
            editor.Unfocus();
            // Disabling then re-enabling the editor leaves it enabled, so it stays usable after
            // focus is dropped.
            editor.IsEnabled = false;
            editor.IsEnabled = true;
        }

        #region BACK_EVENT
        public event EventHandler Back;

        void Back_Clicked(object sender, EventArgs e)
        {
            UnfocusEditor();
            Back?.Invoke(this, new EventArgs());
        }
        #endregion

        #region SUCCESS_EVENT
        public event EventHandler<string> Success;

        void Submit_Clicked(object sender, EventArgs e)
        {
            UnfocusEditor();
            // Handlers get the text as it is, with no trimming or empty check.
            Success?.Invoke(this, editor.Text);
        }
        #endregion
    }
}
