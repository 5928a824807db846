/*
 * Shows a page whose body is read from an app package text file named after the chosen PageType
 * (Terms reads "Terms.txt") and whose title comes from the string table. The file loads on a
 * background task, and the Text setter raises change notification so the page updates once loading
 * finishes.
 */
using System;
using System.IO;

using FenvaTix.Base.Student.Managers;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;

using System.Threading.Tasks;

namespace FenvaTix.App.Base.Views.Profile
{
    public partial class TextPage : ContentPage
    {
        public enum PageType
        {
            Legal,
            Terms,
            Privacy
        }
        private PageType Type;
        public TextPage(PageType pageType)
        {
            Type = pageType;
            InitializeComponent();
            Task.Run(LoadText);
        }

        public async Task LoadText()
        {
            // If the file can't be opened or read, Text stays null.
            try
            {
                using var stream = await FileSystem.OpenAppPackageFileAsync($"{Type}.txt");
                using var reader = new StreamReader(stream);

                Text = reader.ReadToEnd();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Privacy, for example, looks up "DC3_Profile_Privacy".
        /// </summary>
        public string PageTitle => StringTableManager.Instance.GetText($"DC3_Profile_{Type}");

        private string _Text;
        public string Text
        {
            get => _Text;
            set
            {
                _Text = value;
                OnPropertyChanged(nameof(Text));
            }
        }
    }
}
