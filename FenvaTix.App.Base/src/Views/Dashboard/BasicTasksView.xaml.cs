/*
 * Turns the session's basic tasks into flat display rows for the dashboard. Each row carries
 * answered and remaining question counts and two star widths that split a progress bar. The rows
 * are built before the XAML loads. A license-class label goes only on the first shown row of each
 * class, and only when the session has more than one class.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;
using FenvaTix.App.Base.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;

namespace FenvaTix.App.Base.Views.Dashboard;

public partial class BasicTasksView : ContentView
{
    public BasicTasksView()
    {
        // BasicTasks raises no change notification, so it is filled before InitializeComponent.
        this.InitBasicTasks();
        InitializeComponent();
    }

    private SessionData SessionData => SessionData.Instance;

    public System.Collections.Generic.List<BasicTask> BasicTasks { get; private set; }

    public class BasicTask {
        public string LicenseClass { get; set; }
        public string Name { get; set; }
        public int AnsweredQuestions { get; set; }
        public int RemainingQuestions { get; set; }
        public bool ShowLicenseClass => !String.IsNullOrEmpty(this.LicenseClass);

        /// <summary>
        /// Example: 3 answered and 7 remaining give 0.3. When both counts are zero the result is 0,
        /// which avoids dividing by zero.
        /// </summary>
        private double Progress => (this.AnsweredQuestions + this.RemainingQuestions) > 0 ? 
            ((double)this.AnsweredQuestions / (this.AnsweredQuestions + this.RemainingQuestions)) : 0d;
        /// <summary>
        /// With progress 0.3, the two star columns get widths 0.3 and 0.7.
        /// </summary>
        public GridLength ProgressGridLength => new GridLength(this.Progress, GridUnitType.Star);
        public GridLength ProgressInverseGridLength => new GridLength(1 - this.Progress, GridUnitType.Star);
    }
    
    private void InitBasicTasks() {
        string lastLicenseClass = null;
        this.BasicTasks = new System.Collections.Generic.List<BasicTask>();
        // A null BasicTasks yields an empty loop and an empty list.
        foreach (BasicTasksLicenseClass classesItem in SessionData.BasicTasks?.LicenseClasses ?? new System.Collections.Generic.List<BasicTasksLicenseClass>()) {
            foreach (FenvaTix.Base.Student.Models.ServiceAccess.BasicTask basicTask in classesItem.Tasks) {
                string classLabel = null;
                // Tasks with no non-empty questions add no row. A label skipped this way moves to
                // the class's next shown task.
                int totalQuestions = basicTask.Questions.IgnoreEmptyQuestions().Count;
                if (totalQuestions > 0) {
                    int answered = SessionData.GetBasicTaskProgress(basicTask);
                    if (lastLicenseClass != classesItem.LicenseClass) {
                        lastLicenseClass = classesItem.LicenseClass;
                        if (SessionData.BasicTasks.LicenseClasses.Count > 1) {
                            classLabel = String.Format(StringTableManager.Instance.GetText("DC3_BasicTasks_Class"), lastLicenseClass);
                        }
                    }
                    this.BasicTasks.Add(new BasicTask
                    {
                        LicenseClass = classLabel,
                        Name = basicTask.Name,
                        AnsweredQuestions = answered,
                        RemainingQuestions = totalQuestions - answered
                    });
                }
            }
        }
    }
}
