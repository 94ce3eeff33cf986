/*
 * Supplies the utility's name, a display string of name plus version, and a release flag, all read
 * from the application's Settings.Default. Instance creates one shared object on first use. The
 * public constructor also allows separate instances, which hold no state of their own, so each
 * returns the same values.
 */
namespace ThunderboltDeviceUpdaterCmd
{
    public class DeviceCmdlineAppSettings
    {
        private static DeviceCmdlineAppSettings sm_instance = null;

        public DeviceCmdlineAppSettings()
        {
        }

        public static DeviceCmdlineAppSettings Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = new DeviceCmdlineAppSettings();
                }
                return sm_instance;
            }
        }

        public string UpdaterUtilityName
        {
            get
            {
                return ThunderboltDeviceUpdaterCmd.Properties.Settings.Default.Name;
            }
        }

        public string AppNameAndVersion
        {
            get
            {
                System.Version appVersion;
                string versionString;
                string nameAndVersionString;

                if (IsCustomerReleased)
                {
                    try
                    {
                        // Only a null version setting is caught and turned into the error text. A
                        // malformed string makes Version.Parse throw FormatException or
                        // ArgumentException, and these leave the getter.
                        appVersion = System.Version.Parse(ThunderboltDeviceUpdaterCmd.Properties.Settings.Default.Version);
                        versionString = appVersion.Major.ToString() + "." + appVersion.Minor.ToString();
                        nameAndVersionString = ThunderboltDeviceUpdaterCmd.Properties.Settings.Default.Name + " " + versionString;
                    }
                    catch (System.ArgumentNullException)
                    {
                        nameAndVersionString = "Error: App Vesrion Unknown";
                    }
                }
                else
                {
                    nameAndVersionString = ThunderboltDeviceUpdaterCmd.Properties.Settings.Default.Name + " " + ThunderboltDeviceUpdaterCmd.Properties.Settings.Default.Version;
                }

                return nameAndVersionString;
            }
        }

        public bool IsCustomerReleased
        {
            get { return ThunderboltDeviceUpdaterCmd.Properties.Settings.Default.IsCustomerReleased; }
        }
    }
}
