/*
 * Keeps the user's start-up language in .NET application settings. Default is one shared instance
 * wrapped by Synchronized. Language is read and written by key through the base class indexer and
 * gives en-GB until a user value is stored.
 */
using System.Configuration;

namespace tordeNex
{
    /// <summary>
    /// The user's settings: the language the program starts in.
    /// </summary>
    internal sealed class tordeNexSet : ApplicationSettingsBase
    {
        private static tordeNexSet defaultInstance = (tordeNexSet)Synchronized(new tordeNexSet());

        public static tordeNexSet Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("en-GB")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }
    }
}
