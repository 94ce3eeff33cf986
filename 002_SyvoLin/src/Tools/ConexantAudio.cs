/*
 * Checks and updates Conexant audio firmware through the bundled FWUpdate006.exe.
 * CheckPrerequisites deletes any old log, runs the tool with -check_version, finds the
 * CURRENT_VERSION line in FWUpdate006.log, translates the vendor value through a fixed table into
 * a dotted version and compares that with newVersion. Every detection failure, including
 * exceptions, falls back to OutOfDate with existVersion set to "detection unavailable" and returns
 * true, so an update is offered whenever the installed version cannot be established. Run then
 * applies the update with -s -force and maps exit codes 0 and 2 to UpToDate.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SyvoLin.Tools
{
    public class ConexantAudio : ToolBase
    {
        private static string EXE_FILENAME = "FWUpdate006.exe";
        private static string LOG_FILENAME = "FWUpdate006.log";
        /// <summary>
        /// Maps the vendor's hyphenated firmware identifier from the log to a dotted version that
        /// System.Version can compare with newVersion.
        /// </summary>
        private Dictionary<string, string> vendorToSoftpaqVersion = new Dictionary<string, string>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConexantAudio()
            : base("ConexantAudio", "Conexant Audio")
        {
            // Update this version when a new SoftPaq is released.
            this.newVersion = "1.07";

            // Dictionary.Add throws on a duplicate key, so each identifier may appear only once.
            // Only "14-0D-38" maps to "1.07", the current newVersion, so it is the only entry that
            // reads as UpToDate.
            this.vendorToSoftpaqVersion.Add("14-0D-42", "1.01");
            this.vendorToSoftpaqVersion.Add("14-0D-33", "1.02");
            this.vendorToSoftpaqVersion.Add("14-0D-34", "1.03");
            this.vendorToSoftpaqVersion.Add("14-0D-37", "1.06");
            this.vendorToSoftpaqVersion.Add("14-0D-38", "1.07");
        }

        /// <summary>
        /// Returns true if FW update is available.
        /// </summary>
        /// <returns></returns>
        public override bool CheckPrerequisites()
        {
            try
            {
                int exitCode = 0;

                string filepath = Path.Combine(toolPath, EXE_FILENAME);
                string resultsFilepath = Path.Combine(toolPath, LOG_FILENAME);

                // Check for logs
                if (File.Exists(resultsFilepath))
                {
                    // Removing the old log means any log read below was written by this run of the
                    // tool.
                    File.Delete(resultsFilepath);
                }

                if (!Util.ExecuteProcess(filepath, "-check_version", null, 180000, out exitCode))
                {
                    Log.Write("{0} failed to execute. Defaulting to Out-of-Date.", "ConexantAudio.CheckPrerequisites", LogLevel.Error, EXE_FILENAME);
                    this.existVersion = "detection unavailable";
                    this.firmwareStatus = FirmwareStatus.OutOfDate;
                    return true;
                }

                if (!File.Exists(resultsFilepath))
                {
                    Log.Write("{0} was not found. Defaulting to Out-of-Date.", "ConexantAudio.CheckPrerequisites", LogLevel.Error, EXE_FILENAME);
                    this.existVersion = "detection unavailable";
                    this.firmwareStatus = FirmwareStatus.OutOfDate;
                    return true;
                }

                // The method returns inside the loop, so only the first line starting with
                // CURRENT_VERSION (any case) is considered.
                string[] lines = File.ReadAllLines(resultsFilepath);
                foreach (string line in lines)
                {
                    // Look for the "CURRENT_VERSION" line.
                    if (line.StartsWith("CURRENT_VERSION", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Parse the text after "=" 
                        string[] chunks = line.Split(new char[] { '=' });
                        // "CURRENT_VERSION = 14-0D-37" splits into two parts; a value that itself
                        // contains '=' gives three or more parts and falls back to OutOfDate.
                        if (chunks.Length != 2)
                        {
                            Log.Write("The version line \"{0}\" is in the incorrect format. Defaulting to Out-of-Date.", "ConexantAudio.CheckPrerequisites", LogLevel.Error, line);
                            this.existVersion = "detection unavailable";
                            this.firmwareStatus = FirmwareStatus.OutOfDate;
                            return true;
                        }

                        // Trim any leading or trailing whitespace.
                        string vendorVersion = chunks[1].Trim();
                        // The dictionary uses the default ordinal, case-sensitive comparer, so
                        // "14-0d-37" would not match "14-0D-37".
                        if (!this.vendorToSoftpaqVersion.ContainsKey(vendorVersion))
                        {
                            Log.Write("Vendor version \"{0}\" is either not recognized or supported. Defaulting to Out-of-Date.", "ConexantAudio.CheckPrerequisites", LogLevel.Error, chunks[1]);
                            this.existVersion = "detection unavailable";
                            this.firmwareStatus = FirmwareStatus.OutOfDate;
                            return true;
                        }

                        // Example: "14-0D-37" maps to "1.06", which System.Version reads as 1.6;
                        // 1.6 is below newVersion 1.7, so the status becomes OutOfDate.
                        this.existVersion = this.vendorToSoftpaqVersion[vendorVersion];
                        Version installedFWVersion = new Version(this.existVersion);
                        Version latestFWVersion = new Version(this.newVersion);
                        if (installedFWVersion < latestFWVersion)
                            this.firmwareStatus = FirmwareStatus.OutOfDate;
                        else
                            this.firmwareStatus = FirmwareStatus.UpToDate;
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, such as a read failure or a mapped value Version cannot parse,
                // takes the same OutOfDate fallback.
                Log.WriteException(exception, "ConexantAudio.CheckPrerequisites");
                this.existVersion = "detection unavailable";
                this.firmwareStatus = FirmwareStatus.OutOfDate;
                return true;
            }

            // Reached when the log has no CURRENT_VERSION line at all.
            this.existVersion = "detection unavailable";
            this.firmwareStatus = FirmwareStatus.OutOfDate;
            return true;
        }

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        public override void Run()
        {
            int exitCode = 0;
            // Run the tool.
            if (!Util.ExecuteProcess(Path.Combine(toolPath, EXE_FILENAME), "-s -force", null, 180000, out exitCode))
            {
                // A launch failure returns without touching firmwareStatus, so it keeps the value
                // CheckPrerequisites set.
                Log.Write("{0} failed to execute.", "ConexantAudio.Run", LogLevel.Error, EXE_FILENAME);
                return;
            }

            // Exit code 0 is 'success'. Exit code 2 is 'reboot recommended'.
            if (exitCode == 0 || exitCode == 2)
            { 
                this.firmwareStatus = FirmwareStatus.UpToDate;
            }
            else
            {
                // Any exit code other than 0 or 2 is ToolFailed; Run does not copy the exit code
                // into the exitCode field.
                this.firmwareStatus = FirmwareStatus.ToolFailed;
            }
        }

        /// <summary>
        /// Splits on '-' into exactly three parts and converts each with Convert.ToInt32, so
        /// "1-2-3" gives version 1.2.3. Parts with hexadecimal letters such as "0D" make
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        private bool ParseFWVersionString(string versionString, out Version version)
        {
            // Assigning a default first satisfies the out parameter on the false return path.
            version = new Version();
            int digit1;
            int digit2;
            int digit3;
            string[] chunks = versionString.Split(new char[] { '-' });
            if (chunks.Length != 3)
                return false;
            digit1 = Convert.ToInt32(chunks[0]);
            digit2 = Convert.ToInt32(chunks[1]);
            digit3 = Convert.ToInt32(chunks[2]);
            version = new Version(digit1, digit2, digit3);
            return true;
        }
    }
}
