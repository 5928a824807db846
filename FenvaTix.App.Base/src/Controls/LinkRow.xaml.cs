/*
 * A reusable row view with a title, a bindable command and a direction-dependent arrow glyph.
 * ArrowGlyph is computed on each read from two app-wide singletons rather than stored. It is
 * re-announced whenever FlowDirection changes so that bindings on it fetch a fresh value.
 */
using Microsoft.Maui.Controls;

namespace FenvaTix.App.Base.Controls
{
    public partial class LinkRow : ContentView
    {
        public LinkRow()
        {
            InitializeComponent();
        }

        // Emit OnPropertyChanged for ArrowGlyph when FlowDirection changes
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The FlowDirection value itself is not read by ArrowGlyph; this only prompts bindings
            // to re-query the IsRtl flag.
            if (propertyName == nameof(FlowDirection))
                OnPropertyChanged(nameof(ArrowGlyph));
        }

        // RTL arrow glyph picker.
        public string ArrowGlyph
        {
            get
            {
                // Nothing is cached, so each binding refresh reflects the current IsRtl and
                // configured glyphs.
                return FenvaTix.Base.Student.Managers.StringTableManager.Instance.IsRtl
                    ? FenvaTix.App.Base.Managers.AppConfigManager.Instance.LinkRowGlyphRtl
                    : FenvaTix.App.Base.Managers.AppConfigManager.Instance.LinkRowGlyph;
            }
        }

        /// <summary>
        /// Defaults to null with no change callback, so updates reach the view only through
        /// bindings.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(LinkRow), default(string), propertyChanged: null);
        public string Title { set { SetValue(TitleProperty, value); } get { return (string)GetValue(TitleProperty); } }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(System.Windows.Input.ICommand), typeof(LinkRow), default(System.Windows.Input.ICommand), propertyChanged: null);
        public System.Windows.Input.ICommand Command { set { SetValue(CommandProperty, value); } get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); } }
    }
}
