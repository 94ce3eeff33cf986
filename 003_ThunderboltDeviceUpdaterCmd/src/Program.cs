using System;
using FwUpdaterCore;

namespace ThunderboltDeviceUpdaterCmd
{
    class Program
    {
        /// <summary>
        /// Returns 1 for an unsupported system, no supported device, or rejected arguments;
        /// otherwise returns the runner's exit code.
        /// </summary>
        static int Main(string[] args)
        {
            // Check if system is supported.
            if (FwUpdaterCore.HpSystem.Instance.IsSupported)
            {
                if (HpSystem.Instance.IsDeviceFwUpdateSupported())
                {
                    // GetCommand prints the usage text itself when it returns false, so this path
                    // only returns 1.
                    if (DeviceCmdlineRunner.Instance.GetCommand(args))
                    {
                        return DeviceCmdlineRunner.Instance.RunCommand();
                    }
                }
                else
                {
                    Console.WriteLine("No Contoso compatible devices found. Exiting.");
                    return 1;
                }
            }
            else
            {
                Console.WriteLine(FwUpdaterCore.Properties.Resources.UtilityForHpSystemUsesOnly);
            }

            // error return code
            return 1;
        }
    }
}
