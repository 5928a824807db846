/*
 * Persists cached responses as JSON files in the app data directory, one file per DataCacheKey,
 * named after the key. Every failure is logged and swallowed: Store gives no signal, Load returns
 * the type's default and Clear returns false.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace FenvaTix.App.Base.Managers;

public class DataCache : FenvaTix.Base.Student.Managers.DataCache
{
    /// <summary>
    /// Marked async but awaits nothing, so the file write finishes on the caller's thread before
    /// the task is returned.
    /// </summary>
    public override async Task Store(DataCacheKey dataCacheKey, object response)
    {
        try
        {
            // The file name is the enum value's name plus .json. WriteAllText replaces any earlier
            // content.
            var dataPath = Path.Combine(FileSystem.AppDataDirectory, $"{dataCacheKey}.json");
            var serializedJson = JsonConvert.SerializeObject(response);
            File.WriteAllText(dataPath, serializedJson);
        }
        catch (Exception e)
        {
            LogManager.Log("DataCache.Store failed: " + e.Message);
        }
    }

    public override async Task<T> Load<T>(DataCacheKey dataCacheKey)
    {
        try
        {
            var dataPath = Path.Combine(FileSystem.AppDataDirectory, $"{dataCacheKey}.json");
            // A missing file throws here and ends in default(T), so callers can't tell a missing
            // entry from a failed parse.
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(dataPath));
        }
        catch (Exception e)
        {
            LogManager.Log("DataCache.Load failed: " + e.Message);
        }

        return default(T);
    }

    public override async Task<bool> Clear(DataCacheKey dataCacheKey)
    {
        try
        {
            var dataPath = Path.Combine(FileSystem.AppDataDirectory, $"{dataCacheKey}.json");
            // File.Delete does not throw when the file is absent, so clearing a missing entry
            // still returns true.
            File.Delete(dataPath);
        }
        catch (Exception e)
        {
            LogManager.Log("DataCache.Delete failed: " + e.Message);
            return false;
        }

        return true;
    }

    public override async Task<bool> ClearAll()
    {
        // Clears each key the enum defines and keeps going after a failure. The result is true
        // only if every Clear succeeded.
        var keys = Enum.GetValues(typeof(DataCacheKey));
        var result = true;
        foreach (DataCacheKey key in keys)
        {
            if (!await Clear(key))
            {
                result = false;
            }
        }

        return result;
    }
}
