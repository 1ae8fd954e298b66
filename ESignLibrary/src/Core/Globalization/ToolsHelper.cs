using System;

namespace eSignLibrary.Core.Globalization
{
    public static class ToolsHelper
    {
        /// <summary>
        /// The current time at GMT+7, which keeps no daylight saving time. It is worked out from UTC,
        /// since the Windows zone id (Const.FindSystemTimeZoneById) is not found on every system.
        /// </summary>
        public static DateTime GetGMT7Time()
        {
            return DateTime.SpecifyKind(DateTime.UtcNow.AddHours(7), DateTimeKind.Unspecified);
        }
    }
}
