/*
 * Reads and updates Synaptics VMM DisplayPort firmware with two bundled tools, one that reports
 * the version and one that writes the update. CheckPrerequisites runs the version tool with -s -v
 * from toolPath, finds update.log in toolPath or its parent folder, takes the first line starting
 * with "Ver" as the installed version and compares it with newVersion. A reported "0.00.000" means
 * no device is present. Run passes the full path of the bundled eeprom image to the updater with
 * -s -u and treats only exit code 0 as success.
 */
using System;
using System.IO;

namespace SyvoLin.Tools
{
    public class SynapticsDisplayPort : ToolBase
    {
        private static string DP_TOOL_FILENAME = "VmmDPTool v.8.1.2.0.exe";
        private static string UPDATE_TOOL_FILENAME = "VmmUpdater v.8.1.2.0.exe";
        private static string BIN_FILENAME = "Vmm3320_fw_Trump_Ver3_12_006.eeprom";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SynapticsDisplayPort()
            : base("SynapticsDisplayPort", "Synaptics DisplayPort Adapter")
        {
            // Update this version when a new SoftPaq is released.
            newVersion = "3.12.006";
        }

        /// <summary>
        /// Returns true if FW update is available.
        /// </summary>
        /// <returns></returns>
        public override bool CheckPrerequisites()
        {
            string filepath = Path.Combine(toolPath, DP_TOOL_FILENAME);
            int exitCode = 0;
            // Any old update.log is deleted first so that a log from an earlier run is never
            // parsed.
            string resultsFilepath = Path.Combine(toolPath, "update.log");

            // Check for prior version log files
            if (File.Exists(resultsFilepath))
            {
                File.Delete(resultsFilepath);
            }

            string currentDir = Directory.GetCurrentDirectory();
            // The tool writes update.log into its working directory, so it runs from toolPath. The
            // previous directory is restored even if the run fails.
            Directory.SetCurrentDirectory(this.toolPath);

            bool executeSuccess = Util.ExecuteProcess(filepath, "-s -v", 180000, out exitCode);

            Directory.SetCurrentDirectory(currentDir);

            if (executeSuccess)
            {
                if (!File.Exists(resultsFilepath))
                {
                    // The fallback is the parent folder of toolPath. If toolPath ends with a
                    // separator, GetDirectoryName returns toolPath itself without it, so the same
                    // folder is checked again.
                    resultsFilepath = Path.Combine(Path.GetDirectoryName(toolPath), "update.log");
                }

                if (!File.Exists(resultsFilepath)) 
                {
                    string error = "update.log file not found.";
                    messages.Add(error);
                    Log.Write(error, "SynapticsDisplayPort.CheckPrerequisites", LogLevel.Error);
                    firmwareStatus = FirmwareStatus.ToolFailed;
                    return false;
                }

                // The lines are read into memory before the log is deleted; a failed delete is
                // only logged, and parsing continues.
                string[] lines = File.ReadAllLines(resultsFilepath);
                try
                {
                    File.Delete(resultsFilepath);
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex, "SynapticsDisplayPort.CheckPrerequisites");
                }
                foreach (string line in lines)
                {
                    // The "Ver" prefix is matched in any case and must be followed by at least one
                    // character, so "Ver3.12.006" gives "3.12.006".
                    if (line.StartsWith("Ver", StringComparison.InvariantCultureIgnoreCase) && line.Length > 3)
                    {
                        existVersion = line.Substring(3, line.Length - 3);
                        // Exactly "0.00.000" is taken to mean no device; existVersion is cleared
                        // and the status is DeviceNotFound.
                        if (existVersion.Equals("0.00.000"))
                        {
                            existVersion = string.Empty;
                            this.firmwareStatus = FirmwareStatus.DeviceNotFound;
                            Log.Write("\"{0}\" was not found.", "SynapticsDisplayPort.CheckPrerequisites", LogLevel.Error, this.name);
                            return false;
                        }
                        try
                        {
                            // "3.12.006" parses as 3.12.6, equal to newVersion, which gives
                            // UpToDate; "3.11.010" parses as 3.11.10, which is lower and gives
                            // OutOfDate. Text that Version cannot parse ends as ToolFailed.
                            Version installedFWVersion = new Version(existVersion);
                            Version latestFWVersion = new Version(newVersion);
                            if (latestFWVersion > installedFWVersion)
                                firmwareStatus = FirmwareStatus.OutOfDate;
                            else 
                                firmwareStatus = FirmwareStatus.UpToDate;

                            Log.Write("{0} version {1} found.", "SynapticsDisplayPort.CheckPrerequisites", LogLevel.Informative,
                                this.Name, this.existVersion);
                            return true;
                        }
                        catch(Exception ex)
                        {
                            Log.WriteException(ex, "SynapticsDisplayPort.CheckPrerequisites");
                            this.firmwareStatus = FirmwareStatus.ToolFailed;
                            return false;
                        }
                    }
                }
            }
            else
            {
                Log.Write("{0} failed with exit code {1}.", "SynapticsDisplayPort.CheckPrerequisites", LogLevel.Error,
                    this.name, exitCode);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                return false;
            }

            // Reached when the log has no usable "Ver" line.
            firmwareStatus = FirmwareStatus.Unknown;
            return false;
        }

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        public override void Run()
        {
            int exitCode = 0;

            // Run the tool.
            if (!Util.ExecuteProcess(Path.Combine(toolPath, UPDATE_TOOL_FILENAME), string.Format("-s -u \"{0}\"", Path.Combine(toolPath, BIN_FILENAME)), null, 180000, out exitCode))
            {
                Log.Write("{0} failed to execute.", "SynapticsDisplayPort.Run", LogLevel.Error, UPDATE_TOOL_FILENAME);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                return;
            }

            // Only exit code 0 counts as a successful update.
            if (exitCode != 0)
            {
                Log.Write("{0} failed with exit code {1}.", "SynapticsDisplayPort.Run", LogLevel.Error, UPDATE_TOOL_FILENAME, exitCode);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                // The exit code is stored only on this failure path; a launch failure above leaves
                // the exitCode field unchanged.
                this.exitCode = exitCode;
                return;
            }
            this.firmwareStatus = FirmwareStatus.UpToDate;
        }
    }
}
