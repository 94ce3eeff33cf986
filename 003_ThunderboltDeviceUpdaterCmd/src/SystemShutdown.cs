using System.Diagnostics;

namespace ThunderboltDeviceUpdaterCmd
{
    static class SystemShutdown
    {
        /// <summary>
        /// Asks Windows to restart the PC after the given delay.
        /// </summary>
        public static void Init(int delayMs)
        {
            var startInfo = new ProcessStartInfo("shutdown.exe", "/r /t " + (delayMs / 1000)) { UseShellExecute = false };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
