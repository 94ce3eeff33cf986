using Microsoft.Win32;
using System;

namespace FwUpdaterCore
{
    public class HpSystem
    {
        public static readonly HpSystem Instance = new HpSystem();

        /// <summary>
        /// True when the PC's manufacturer, as the BIOS reports it, names Contoso.
        /// </summary>
        public bool IsSupported
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    var manufacturer = (key == null) ? null : key.GetValue("SystemManufacturer") as string;
                    return manufacturer != null && manufacturer.IndexOf("Contoso", StringComparison.OrdinalIgnoreCase) > -1;
                }
            }
        }

        /// <summary>
        /// True when a dock's Thunderbolt device controller is connected.
        /// </summary>
        public bool IsDeviceFwUpdateSupported()
        {
            return DeviceControllers.Instance.Controllers.Count > 0;
        }
    }
}
