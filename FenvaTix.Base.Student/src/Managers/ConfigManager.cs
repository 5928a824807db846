/*
 * Abstract per-platform settings reached through a static Instance, which must be assigned before
 * use; RequestHelper reads SupportsBasicTasks and SupportsLessons to decide which startup
 * downloads to run.
 */
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Util;
using Microsoft.Extensions.Localization;

namespace FenvaTix.Base.Student.Managers
{
	public abstract class ConfigManager
	{
		public static ConfigManager Instance { get; set; }

		/// <summary>
		/// Defaults to false unless a platform overrides it.
		/// </summary>
		public virtual bool IsWeb => false;

		public abstract string ServiceUrlBase { get; }

		public abstract string ServiceSiteKey { get; }

		public abstract bool SupportsBasicTasks { get; }

		public abstract bool SupportsLessons { get; }

		public abstract bool ProfileHasTerms { get; }

		public abstract bool ProfileHasPrivacyPolicy { get; }
	
		public abstract bool DemoAskForDrivingSchoolName { get; }
		
		public abstract ProductType ProductType { get; }
	}
}
