/*
 * Formats a byte count as a localized size string using templates from the string table.
 */
using FenvaTix.Base.Student.Managers;
using System;

namespace FenvaTix.Base.Student.Util
{
    public static class Helpers
    {
        /// <summary>
        /// Returns formatted "size" depending on actual physical file size
        /// </summary>
        public static string GetFormattedSize(long bytes)
        {
            // Below 1 GiB the size is shown in MB rounded up, e.g. 1,572,864 bytes gives 2;
            // otherwise GB to one decimal.
            if (bytes < 1 * 1024 * 1024 * 1024)
                return string.Format(StringTableManager.Instance.GetText("DC3_Common_Size_MB"), Math.Ceiling((double)bytes / 1024 / 1024));
            else
                return string.Format(StringTableManager.Instance.GetText("DC3_Common_Size_GB"), Math.Round((double)bytes / 1024 / 1024 / 1024, 1));
        }
    }
}
