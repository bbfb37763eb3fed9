using System.Configuration;

namespace Taltavio_JPK.Properties
{
    /// <summary>
    /// Application-scoped settings, read from the applicationSettings section of App.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        public string Upo => (string)this["Upo"];

        [ApplicationScopedSetting]
        public string Xslt => (string)this["Xslt"];

        [ApplicationScopedSetting]
        public string Certyfikat => (string)this["Certyfikat"];

        [ApplicationScopedSetting]
        public string Status => (string)this["Status"];

        [ApplicationScopedSetting]
        public string Internet => (string)this["Internet"];
    }
}
