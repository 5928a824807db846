/*
 * Attaches a XAML layout to the base award page, passing the award type and optional license
 * object straight through.
 */
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui.Controls;

namespace FenvaTix.App.Base.Views.Test;

public partial class AwardPage : AwardPageBase
{
	public AwardPage(AwardType type, BasicTasksLicenseClass basicTasksLicenseClass=null) : base(type, basicTasksLicenseClass)
	{
		// Builds the XAML-declared controls, which runs only after the base constructor has
		// finished.
		this.InitializeComponent();
	}
}
