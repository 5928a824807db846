/*
 * Empty subclass of the base app configuration, installed as its singleton at startup.
 */
namespace FenvaTix.App.Student.Managers;

public class AppConfigManager : Base.Managers.AppConfigManager
{
}
