using Microsoft.Win32;

namespace FwUpdaterCore
{
    public static class HpBiosSetting
    {
        /// <summary>
        /// Sets the PC's BIOS setting that cold-resets the DisplayPort controller.
        /// </summary>
        public static void SetDpControllerColdReset()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Contoso\BIOS"))
            {
                key.SetValue("DpControllerColdReset", 1, RegistryValueKind.DWord);
            }
        }
    }
}
