/*
 * Student configuration singleton over the shared base: the service address comes from an
 * environment variable with a fixed fallback, and the other values turn on tasks, lessons, profile
 * terms and privacy-policy entries, and the demo school-name prompt.
 */
using FenvaTix.Base.Student.Util;

namespace FenvaTix.App.Student.Managers;

public class ConfigManager : FenvaTix.Base.Student.Managers.ConfigManager
{
    #region Computed Properties
    // FENVATIX_SERVICE_URL points the app at another service, such as the stand-in on this machine.
    public override string ServiceUrlBase => Environment.GetEnvironmentVariable("FENVATIX_SERVICE_URL") ?? "https://www.fenvatix.example/api/";
    public override string ServiceSiteKey => "DC";
    public override bool SupportsBasicTasks => true;
    public override bool SupportsLessons => true;
    public override bool ProfileHasTerms => true;
    public override bool ProfileHasPrivacyPolicy => true;
    public override bool DemoAskForDrivingSchoolName => true;
    public override ProductType ProductType => ProductType.FenvaTix;
    #endregion
}
