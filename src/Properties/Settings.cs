/*
 * Typed access to application-scoped settings through one synchronized Default instance: HashKey
 * (empty by default), plus the SOAP endpoint and the push socket URL, both on localhost port 5080
 * by default. The properties are read-only, yet Settings.Default["HashKey"] can still be assigned
 * through the base indexer, as the tests do; for application-scoped settings that change lasts
 * only in memory.
 */
namespace FreshPrinter.Properties
{
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HashKey
        {
            get { return ((string)(this["HashKey"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:5080/FreshPrinterService")]
        public string ServerURL
        {
            get { return ((string)(this["ServerURL"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ws://localhost:5080")]
        public string PushSocketUrl
        {
            get { return ((string)(this["PushSocketUrl"])); }
        }
    }
}
