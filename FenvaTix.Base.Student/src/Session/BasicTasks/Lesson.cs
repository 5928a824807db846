/*
 * Holds a lesson's title, subtitle, numeric progress and an optional list of its tasks.
 */
using System;
using System.Collections.Generic;

namespace FenvaTix.Base.Student.Session.BasicTasks
{
    public class Lesson
    {
		public string Title { get; set; }
		public string SubTitle { get; set; }
		public double Progress { get; set; }
		public List<BasicTask>? Tests { get; set; }

    }
}
