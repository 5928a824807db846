/*
 * Offers a fixed list of report categories, each pairing a type code with a localized title looked
 * up when the view is built. Picking one through the ReportTypeSelected command raises
 * ReportSelected with that entry, so the host page learns which category was chosen.
 */
using FenvaTix.Base.Student.Managers;
using System;
using System.Collections.Generic;

namespace FenvaTix.App.Base.Controls.Popups.Report;

public partial class ReportTypeView : ContentView
{
    #region Properties

    /// <summary>
    /// One-way bindable string that defaults to empty.
    /// </summary>
    public static readonly BindableProperty IdTextProperty = BindableProperty.Create(nameof(IdText), typeof(string), typeof(ReportTypeView), string.Empty, BindingMode.OneWay);

    public string IdText
    {
        get { return (string)GetValue(IdTextProperty); }
        set { SetValue(IdTextProperty, value); }
    }

    public List<ReportType> ReportTypes { get; set; }

    /// <summary>
    /// Each read builds a new command, which passes the chosen entry to ReportSelected and does
    /// nothing when no handler is attached.
    /// </summary>
    public Command ReportTypeSelected
    {
        get
        {
            return new Command<ReportType>((reportType) =>
            {
                ReportSelected?.Invoke(this, reportType);
            });
        }
    }


    #endregion

    #region Events

    public event EventHandler<ReportType> ReportSelected;

    #endregion


    public ReportTypeView()
    {
        // The list is filled before InitializeComponent because this plain property raises no
        // change notification, so bindings created there would not see a later assignment.
        ReportTypes = new List<ReportType>()
        {
            new ReportType { Type = "INCORRECT_QUESTION", Title = StringTableManager.Instance.GetText("DC3_Report_WrongAnswer") },
            new ReportType { Type = "DUPLICATE", Title = StringTableManager.Instance.GetText("DC3_Report_Duplicate") },
            new ReportType { Type = "SITUATION_DOES_NOT_EXIST", Title = StringTableManager.Instance.GetText("DC3_Report_Deprecated") },
            new ReportType { Type = "UNCOVERED_LICENSEPLATE_OR_PERSON", Title = StringTableManager.Instance.GetText("DC3_Report_Person") },
            new ReportType { Type = "INCORRECT_SPELLING", Title = StringTableManager.Instance.GetText("DC3_Report_Spelling") },
            new ReportType { Type = "OTHER", Title = StringTableManager.Instance.GetText("DC3_Report_Other") },
        };

        InitializeComponent();
    }

    /// <summary>
    /// Type holds the fixed category code and Title holds the localized text shown to the user.
    /// </summary>
    public class ReportType
    {
        public string Title { get; set; }
        public string Type { get; set; }

    }
}
