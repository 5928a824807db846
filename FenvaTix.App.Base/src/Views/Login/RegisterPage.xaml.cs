/*
 * Maps the entry controls declared in this page's markup onto the overridable entry properties of
 * RegisterPageBase, covering five serial-number parts and a driving-school code.
 */
using FenvaTix.Base.Student;

namespace FenvaTix.App.Base.Views.Login;
public partial class RegisterPage : RegisterPageBase
{
	public RegisterPage (bool isAddOn = false) : base (isAddOn)
	{
		// Builds the markup's controls; until this runs, the fields returned by the overrides
		// below are null.
		InitializeComponent();
	}

	public override Entry SerialNumber1Entry => serialNumber1Entry;

	public override Entry SerialNumber2Entry => serialNumber2Entry;

	public override Entry SerialNumber3Entry => serialNumber3Entry;

	public override Entry SerialNumber4Entry => serialNumber4Entry;

	public override Entry SerialNumber5Entry => serialNumber5Entry;

	public override Entry DrivingSchoolCodeEntry => drivingSchoolCodeEntry;
}
