/*
 * Fills the startup request with app and device details, and logs the user out by detaching the
 * push and analytics user identity. It then discards cached data, the download manager and the
 * session.
 */
using System;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace FenvaTix.App.Base.Managers;

public class RequestHelper : FenvaTix.Base.Student.Managers.RequestHelper
{
    public override GetStartupDataRequest GetStartupDataRequest()
    {
        return new GetStartupDataRequest()
        {
            Version = AppInfo.VersionString,
            OSVersion = DeviceInfo.VersionString,
            DeviceType = GetDeviceType(),
            ModelType = DeviceInfo.Model,
            Manufacturer = DeviceInfo.Manufacturer,
        };
    }

    public override string GetDeviceType()
    {
        // Any platform other than iOS, such as Windows or Mac Catalyst, reports android. An iOS
        // tablet reports ipad.
        return DeviceInfo.Platform == DevicePlatform.iOS
            ? (DeviceInfo.Idiom == DeviceIdiom.Tablet ? "ipad" : "iphone")
            : "android";
    }

    public static void Logout()
    {
        // Each SDK reset has its own try block, so a failure in one doesn't skip the other or the
        // cleanup below.
        try
        {
            OneSignalSDK.DotNet.OneSignal.Logout();
        }
        catch (Exception e)
        {
            LogManager.Log("RequestHelper.Logout ResetOneSignal Exception: " + e.Message);
        }

        try
        {
            Microsoft.AppCenter.AppCenter.SetUserId(null);
        }
        catch (Exception e)
        {
            LogManager.Log("RequestHelper.Logout ResetAppCenter Exception: " + e.Message);
        }

        // The returned task is not awaited, so its result and any failure are not observed here.
        DataCache.Instance.ClearAll();
        // This only drops the singleton. The next access to DownloadManager.Instance builds a new,
        // empty manager.
        DownloadManager.Instance.Abandon();
        SessionData.Instance.Abandon();
    }
}
