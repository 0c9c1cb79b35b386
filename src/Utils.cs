/*
 * Reads the assembly version and derives a build timestamp from it.
 */
using System;
using System.Reflection;

namespace SeldaTia
{
    public static class Utils
    {
        public static Version CurrentAppVersion = Assembly.GetExecutingAssembly().GetName().Version;

        public static DateTime CurrentVersionCompileDate
        {
            get
            {
                var version = CurrentAppVersion;
                DateTime dt = new DateTime(2000, 1, 1);
                // Build counts days past the base date and Revision counts two-second steps, so
                // Build 10 with Revision 1800 adds ten days and one hour.
                dt = dt.AddDays(version.Build);
                return dt.AddSeconds(version.Revision * 2);
            }
        }
    }
}
