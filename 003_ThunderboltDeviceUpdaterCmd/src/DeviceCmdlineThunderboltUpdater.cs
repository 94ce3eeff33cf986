using FwUpdaterCore;
using System;
using System.Collections.Generic;
using System.IO;

namespace ThunderboltDeviceUpdaterCmd
{
    /// <summary>
    /// Loads the dock's Thunderbolt device controllers, shows them and flashes them. Every line
    /// goes to the console and to updater.log.
    /// </summary>
    class DeviceCmdlineThunderboltUpdater
    {
        /// <summary>
        /// The exit code: for an update 0 when flashed, 1 when no image fits, 2 when a flash failed.
        /// </summary>
        protected int m_errorCode = 0;
        private List<Controller> m_controllers = new List<Controller>();
        private string m_fwFileName = "";

        public void LoadControllers()
        {
            DeviceCmdlineUtilities.LogFileAndConsoleOutput(DeviceCmdlineAppSettings.Instance.AppNameAndVersion);
            m_controllers = DeviceControllers.Instance.Controllers;
        }

        /// <summary>
        /// Also writes the lines to version.txt in the current directory, where SyvoLin reads them.
        /// </summary>
        public void DisplayControllersList()
        {
            var lines = new List<string>();
            foreach (var controller in m_controllers)
            {
                lines.Add(controller.Description + " - Firmware Version: " + controller.Version);
                DeviceCmdlineUtilities.LogFileAndConsoleOutput(lines[lines.Count - 1]);
            }
            File.WriteAllLines("version.txt", lines);
        }

        public void DisplayControllerSsids()
        {
            foreach (var controller in m_controllers)
            {
                DeviceCmdlineUtilities.LogFileAndConsoleOutput(controller.Description + " - SSID: " + controller.ModelID);
            }
        }

        public void SetFwFileName(string fileName)
        {
            m_fwFileName = fileName;
        }

        /// <summary>
        /// Flashes each device controller with the given image, or else with the image in ./bin
        /// that fits it.
        /// </summary>
        public void UpdateFirmware()
        {
            bool flashed = false;
            bool failed = false;
            foreach (var controller in m_controllers)
            {
                string file = m_fwFileName;
                if (file == "")
                {
                    var fwFile = FwFile.FindFor(controller);
                    if (fwFile == null)
                    {
                        DeviceCmdlineUtilities.LogFileAndConsoleOutput(controller.Description + " - No firmware image in ./bin fits SSID " + controller.ModelID);
                        continue;
                    }
                    file = fwFile.FilePath;
                }

                try
                {
                    controller.UpdateFirmware(file);
                    flashed = true;
                    DeviceCmdlineUtilities.LogFileAndConsoleOutput(controller.Description + " - Firmware updated with " + file);
                }
                catch (Exception e)
                {
                    failed = true;
                    DeviceCmdlineUtilities.LogFileAndConsoleOutput(controller.Description + " - Firmware update with " + file + " failed: " + e.Message);
                }
            }
            m_errorCode = failed ? 2 : (flashed ? 0 : 1);
        }
    }
}
