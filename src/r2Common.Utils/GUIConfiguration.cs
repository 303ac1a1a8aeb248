/*
 * Shares one SystemConfiguration, read when the class is first used, and adds a string test that
 * treats whitespace-only text as empty.
 */
using Velneto.RISr2.Configuration;

namespace Velneto.RISr2.r2Common.Utils
{
    public static class GUIConfiguration
    {
        /// <summary>
        /// A setting that fails to convert surfaces here as a TypeInitializationException on first
        /// use.
        /// </summary>
        private static readonly SystemConfiguration mInstance = new SystemConfiguration();

        public static SystemConfiguration getInstance()
        {
            return mInstance;
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullEmptyOrSpaces(this string s)
        {
            return s == null || s.Trim().Length == 0;
        }
    }
}
