/*
 * Holds a bindable set of tabs and a bindable command. Running TabChanged with a tab clears
 * Selected on every tab in Tabs, marks the given tab, then passes it to Command. Each Tab raises
 * PropertyChanged when Selected changes, so bound views can restyle.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace FenvaTix.App.Base.Controls;

/// <summary>
/// TabsView (Horizontal ScrollView Stack)
/// </summary>
public partial class TabsView : ContentView
{
    public TabsView()
    {
        InitializeComponent();
    }

    public IEnumerable<Tab> Tabs
    {
        get => (IEnumerable<Tab>)GetValue(TabsProperty);
        set => SetValue(TabsProperty, value);
    }

    /// <summary>
    /// Each read of this property builds a new Command. Tabs is enumerated without a null check, so
    /// it must be set before a tab is chosen.
    /// </summary>
    public Command<Tab> TabChanged => new(tab =>
    {
        foreach (var item in Tabs)
        {
            if (item.Selected)
                item.Selected = false;
        }

        tab.Selected = true;
        // This runs after the flags are updated, so the handler sees the new selection. A null
        // Command is skipped.
        Command?.Execute(tab);
    });

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public static readonly BindableProperty TabsProperty = BindableProperty.Create(nameof(Tabs), typeof(IEnumerable<Tab>), typeof(TabsView), null);
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TabsView), null);

    /// <summary>
    /// Tab Class
    /// </summary>
    public class Tab : INotifyPropertyChanged
    {
        private bool _Selected;
        public object Id { get; set; }
        public string Title { get; set; }

        public bool Selected
        {
            get => _Selected;
            set
            {
                // Raises the event only on a real change, so the clearing loop stays silent for
                // tabs that were not selected.
                if (_Selected != value)
                {
                    _Selected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
