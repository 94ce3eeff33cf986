/*
 * Detects and updates Thunderbolt 3 dock firmware with the bundled
 * ThunderboltUpdaterDevice.CMD.exe. ExtractFiles unpacks the embedded resources into toolPath and
 * moves every .bin file into a bin subfolder. CheckPrerequisites runs the tool with -d from
 * toolPath, reads the Firmware Version line from version.txt and, going by the first three version
 * parts, identifies the dock as Trump (x.0.3) or TrumpPlus (x.0.4), storing dockType and taking
 * newVersion from the matching static NewFirmwareInfo. Run executes the tool with -u and sets
 * newVersion again from dockType, so it depends on CheckPrerequisites having run on the same
 * instance.
 */
using System;
using System.IO;

namespace SyvoLin.Tools
{
    public class IntelT3Dock : ToolBase
    {
        private static string TOOL_FILENAME = "ThunderboltUpdaterDevice.CMD.exe";
        private static string LOG_FILENAME = "version.txt";

        /// <summary>
        /// Specifies what type of Dock is attached.
        /// </summary>
        private enum DockTypes
        {
            Trump,
            TrumpPlus,
            NotDetected
        };

        /// <summary>
        /// Only CheckPrerequisites changes this field; Run reads it to choose which target version
        /// to report.
        /// </summary>
        private DockTypes dockType = DockTypes.NotDetected;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IntelT3Dock()
            : base("IntelT3Dock",  "Intel Thunderbolt 3 Dock Firmware")
        {
            // Replaced by the matching NewFirmwareInfo version once a Trump or TrumpPlus dock is
            // recognized; otherwise it stays as given here.
            newVersion = "27.0.x.x.x";
        }

        /// <summary>
        /// Returns true if FW update is available.
        /// </summary>
        /// <returns></returns>
        public override bool CheckPrerequisites()
        {
            string filepath = Path.Combine(toolPath, TOOL_FILENAME);
            int exitCode = 0;
            string resultsFilepath = Path.Combine(toolPath, LOG_FILENAME);

            // Check for prior version log files
            if (File.Exists(resultsFilepath))
            {
                // Deleting the old version.txt means a missing file after the run shows that the
                // tool produced none this time.
                File.Delete(resultsFilepath);
            }

            string currentDir = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so the change is visible to the whole process
            // until the restore just after the run.
            Directory.SetCurrentDirectory(this.toolPath);

            bool executeSuccess = Util.ExecuteProcess(filepath, "-d", true, 360000, out exitCode);
            
            Directory.SetCurrentDirectory(currentDir);

            if (!executeSuccess)
            {
                Log.Write("{0} failed with exit code {1}.", "IntelT3Dock.CheckPrerequisites", LogLevel.Error,
                    this.name, exitCode);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                return false;
            }

            string[] lines = new string[0];
            if (File.Exists(resultsFilepath))
            {
                lines = File.ReadAllLines(resultsFilepath);
            }
            else
            {
                string error = "version.log file not found.";
                messages.Add(error);
                Log.Write(error, "IntelT3Dock.CheckPrerequisites", LogLevel.Error);
                // A missing version file is reported as DeviceNotFound rather than ToolFailed, and
                // the text is also added to messages.
                firmwareStatus = FirmwareStatus.DeviceNotFound;
                return false;
            }

            try
            {
                foreach (string line in lines)
                {
                    // Matches "Firmware Version" anywhere in the line, in any case; the first
                    // matching line decides the outcome.
                    if (line.IndexOf("Firmware Version", StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        string[] chunks = line.Split(new char[] { ':' });
                        if (chunks.Length <= 1)
                        {
                            break;
                        }
                        // The last colon-separated part is taken, so "Firmware Version:
                        // 27.0.3.1.3" gives "27.0.3.1.3". A matching line with no colon breaks out
                        // of the loop and ends with Unknown.
                        this.existVersion = chunks[chunks.Length - 1].Trim();

                        ExtendedVersion existingVersion = null;
                        if (!ExtendedVersion.TryParse(this.existVersion, out existingVersion))
                        {
                            this.firmwareStatus = FirmwareStatus.ToolFailed;
                            Log.Write("The version string {0} is in the incorrect format.", "IntelT3Dock.CheckPrerequisites", LogLevel.Error, this.existVersion);
                            return false;
                        }

                        // existVersion is rewritten from the parsed value so that it matches
                        // ExtendedVersion's own text form.
                        this.existVersion = existingVersion.ToString();
                        ExtendedVersion supportedVersionTrump = new ExtendedVersion(27, 0, 0, 0, 0);
                        
                        // Every version below 27.0.0.0.0 is OutOfDate. 18.0.3 and 18.0.4
                        // additionally set the dock type and target version; other old versions
                        // leave dockType NotDetected and newVersion unchanged, but are still
                        // OutOfDate.
                        if (existingVersion < supportedVersionTrump)
                        {
                            // Compare with count 3 looks at the first three parts only, so any
                            // 18.0.3.x.x matches.
                            if (ExtendedVersion.Compare(existingVersion, new ExtendedVersion(18, 0, 3, 0, 0), 3) == 0)
                            {
                                // This is a Trump dock, so display the Trump firmware info.
                                this.dockType = DockTypes.Trump;
                                this.newVersion = trumpFirmwareInfo.NewVersion.ToString();
                            }
                            else if (ExtendedVersion.Compare(existingVersion, new ExtendedVersion(18, 0, 4, 0, 0), 3) == 0)
                            {
                                this.dockType = DockTypes.TrumpPlus;
                                this.newVersion = trumpPlusFirmwareInfo.NewVersion.ToString();
                            }

                            this.firmwareStatus = FirmwareStatus.OutOfDate;
                            Log.Write("Intel FW out of date.", "IntelT3Dock.CheckPrerequisites", LogLevel.Informative);
                            return true;
                        }

                        // For 27.x versions the first three parts select the dock, then the full
                        // five parts are compared with the target. For example, 27.0.3.1.2 is
                        // below 27.0.3.1.3 and is OutOfDate, while 27.0.3.1.3 is UpToDate.
                        if (ExtendedVersion.Compare(existingVersion, new ExtendedVersion(27, 0, 3, 0, 0), 3) == 0)
                        {
                            this.dockType = DockTypes.Trump;
                            this.newVersion = trumpFirmwareInfo.NewVersion.ToString();

                            if (existingVersion < trumpFirmwareInfo.NewVersion)
                            {
                                this.firmwareStatus = FirmwareStatus.OutOfDate;
                                Log.Write("Intel FW out of date.", "IntelT3Dock.CheckPrerequisites", LogLevel.Informative);
                                return true;
                            }
                            else
                            {
                                this.firmwareStatus = FirmwareStatus.UpToDate;
                                Log.Write("{0} version {1} found.", "IntelT3Dock.CheckPrerequisites", LogLevel.Informative,
                                    this.Name, this.existVersion);
                                return true;
                            }
                        }
                        else if (ExtendedVersion.Compare(existingVersion, new ExtendedVersion(27, 0, 4, 0, 0), 3) == 0)
                        {
                            this.dockType = DockTypes.TrumpPlus;
                            this.newVersion = trumpPlusFirmwareInfo.NewVersion.ToString();

                            if (existingVersion < trumpPlusFirmwareInfo.NewVersion)
                            {
                                this.firmwareStatus = FirmwareStatus.OutOfDate;
                                Log.Write("Intel FW out of date.", "IntelT3Dock.CheckPrerequisites", LogLevel.Informative);
                                return true;
                            }
                            else
                            {
                                this.firmwareStatus = FirmwareStatus.UpToDate;
                                Log.Write("{0} version {1} found.", "IntelT3Dock.CheckPrerequisites", LogLevel.Informative,
                                    this.Name, this.existVersion);
                                return true;
                            }
                        }
                        else if (ExtendedVersion.Compare(existingVersion, new ExtendedVersion(27, 0, 4, 0, 0), 3) == 1)
                        {
                            this.dockType = DockTypes.NotDetected;
                            this.firmwareStatus = FirmwareStatus.UpToDate;
                            Log.Write("Intel FW up to date.", "IntelT3Dock.CheckPrerequisites", LogLevel.Informative);
                            return true;
                        }
                        else
                        {
                            this.dockType = DockTypes.NotDetected;
                            this.firmwareStatus = FirmwareStatus.ToolFailed;
                            Log.Write("Could not detect dock type.", "IntelT3Dock.CheckPrerequisites", LogLevel.Error);
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "IntelT3Dock.CheckPrerequisites");
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                return false;
            }

            // Reached when no line contains "Firmware Version" or the loop broke out on a line
            // without a colon.
            this.firmwareStatus = FirmwareStatus.Unknown;
            return false;
        }

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        public override void Run()
        {
            int exitCode = 0;
            try
            {
                string filepath = Path.Combine(toolPath, TOOL_FILENAME);
                // Any existing updater.log in toolPath is removed before the update runs.
                string resultsFilepath = Path.Combine(toolPath, "updater.log");

                // Check for logs
                if (File.Exists(resultsFilepath))
                {
                    File.Delete(resultsFilepath);
                }

                string currentDir = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(this.toolPath);

                string binFileName = string.Empty;

                string arguments = "-u";
                bool executeSuccess = Util.ExecuteProcess(filepath, arguments, true, 600000, out exitCode);
                
                Directory.SetCurrentDirectory(currentDir);

                if (!executeSuccess)
                {
                    Log.Write("{0} failed to execute with exit code {1} for bin file {2}.", "IntelT3Dock.Run", LogLevel.Error,
                        TOOL_FILENAME, exitCode, binFileName);
                    this.firmwareStatus = FirmwareStatus.ToolFailed;
                    return;
                }

                // With dockType NotDetected, newVersion keeps whatever value it already held.
                if (dockType == DockTypes.Trump)
                {
                    this.newVersion = trumpFirmwareInfo.NewVersion.ToString();
                }
                else if (dockType == DockTypes.TrumpPlus)
                {
                    this.newVersion = trumpPlusFirmwareInfo.NewVersion.ToString();
                }

                // Exit codes 0 and 1 both count as UpToDate and any other code as ToolFailed; the
                // exitCode field is not updated in Run.
                if (exitCode == 0)
                {
                    Log.Write("ThunderboltUpdaterDevice.CMD.exe upgrade successful.", "IntelT3Dock.Run", LogLevel.Error, 
                        this.exitCode, binFileName);
                    this.firmwareStatus = FirmwareStatus.UpToDate;
                }
                else if (exitCode == 1)
                {
                    Log.Write("{0} returned exit code {1} for bin file {2}.", "IntelT3Dock.Run", LogLevel.Error,
                        TOOL_FILENAME, exitCode, binFileName);
                    this.firmwareStatus = FirmwareStatus.UpToDate;
                }
                else
                {
                    Log.Write("{0} failed to execute with exit code {1} for bin file {2}.", "IntelT3Dock.Run", LogLevel.Error,
                    TOOL_FILENAME, exitCode, binFileName);
                    this.firmwareStatus = FirmwareStatus.ToolFailed;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception: {0}", "IntelT3Dock.Run", LogLevel.Error, ex.Message);
                // Exceptions are logged by message only and turned into ToolFailed.
                this.firmwareStatus = FirmwareStatus.ToolFailed;
            }
        }

        /// <summary>
        /// Pairs a dock's target firmware version with the name of its signed bin image.
        /// </summary>
        struct NewFirmwareInfo
        {
            public NewFirmwareInfo(ExtendedVersion newVersion, string binFileName)
                : this()
            {
                this.NewVersion = newVersion;
                this.BinFileName = binFileName;
            }

            public ExtendedVersion NewVersion { get; set; }
            public string BinFileName { get; set; }
        }

        /// <summary>
        /// The Trump target is 27.0.3.1.3 and the TrumpPlus target is 27.0.4.2.9;
        /// CheckPrerequisites compares 27.0.3 and 27.0.4 docks against these.
        /// </summary>
        private static NewFirmwareInfo trumpFirmwareInfo = new NewFirmwareInfo(
            new ExtendedVersion(27, 0, 3, 1, 3),
            @"HP_TBT3_Dock_rev27_0_3_1_3_SSID8190_W_TI_01_07_00_04_SEC1_sign.bin");

        private static NewFirmwareInfo trumpPlusFirmwareInfo = new NewFirmwareInfo(
            new ExtendedVersion(27, 0, 4, 2, 9),
            @"HP_TBT3_Dock_rev27_0_4_2_9_SSID0E56_W_TI__01_07_00_04_SEC1_sign.bin");

        /// <summary>
        /// Creates toolPath when it does not exist, extracts the resources whose names start with
        /// "SyvoLin.Tools." plus the tool name, and records their paths in resourceFilePaths before
        /// moving the bin images.
        /// </summary>
        protected override void ExtractFiles()
        {
            if (!Directory.Exists(toolPath))
            {
                Directory.CreateDirectory(toolPath);
            }

            // Extract all files from resource.
            var files = Util.ExtractEmbeddedResourcesWithPrefix(String.Format("SyvoLin.Tools.{0}", this.name), toolPath, false);
            resourceFilePaths.AddRange(files);

            string binDir = Path.Combine(toolPath, "bin");
            if (!Directory.Exists(binDir))
            {
                Directory.CreateDirectory(binDir);
            }
            
            //Move bin files into new 'bin' folder so that the tool can find them.
            string[] binFiles = Directory.GetFiles(toolPath, "*.bin");
            foreach (string binFile in binFiles)
            {
                File.Move(binFile, Path.Combine(binDir, Path.GetFileName(binFile)));
            }
        }
    }
}
