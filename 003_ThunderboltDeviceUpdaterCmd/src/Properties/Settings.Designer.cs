namespace ThunderboltDeviceUpdaterCmd.Properties
{
    /// <summary>
    /// Generated from Settings.settings; the values stand in App.config.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Contoso Thunderbolt(TM) Device Update Utility")]
        public string Name
        {
            get { return ((string)(this["Name"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0.0.0")]
        public string Version
        {
            get { return ((string)(this["Version"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsCustomerReleased
        {
            get { return ((bool)(this["IsCustomerReleased"])); }
        }
    }
}
