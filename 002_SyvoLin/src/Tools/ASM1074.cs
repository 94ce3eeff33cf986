/*
 * Checks and updates ASMedia ASM1074 firmware by running one bundled vendor writer executable from
 * toolPath. CheckPrerequisites runs the writer with /O, reads the version it leaves in
 * ASM107xVersion.txt, reshapes it into a four-part dotted string and compares it with the constant
 * newVersion to set firmwareStatus. Run calls the same writer with /U and the bundled bin file
 * name. Both methods turn a launch failure or a nonzero exit code into ToolFailed and copy the
 * exit code into the exitCode field. The private registry helpers and the error-text mapping are
 * driven by the ASMT_ codes and registry values shown here.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SyvoLin.Tools
{
    public class ASM1074 : ToolBase
    {
        /// <summary>
        /// Both the version check and the update use this one writer; it is resolved against
        /// toolPath each time.
        /// </summary>
        private static string EXE_FILENAME = "HP_107xFWWriter2415_Config140415030000V10.exe";
        private static string BIN_FILENAME = "Config_140415_03_00_00.bin";

        /// <summary>
        /// Constructor.
        /// </summary>
        public ASM1074()
                    : base("ASM1074", "ASMedia ASM1074 Firmware")
        {
            // Update this version when a new SoftPaq is released.
            newVersion = "140415.03.00.00";
        }

        /// <summary>
        /// Returns true if FW update is available.
        /// </summary>
        /// <returns></returns>
        public override bool CheckPrerequisites()
        {
            int exitCode = 0;
            string filepath = Path.Combine(toolPath, EXE_FILENAME);
            string resultsFilepath = Path.Combine(toolPath, "ASM107xVersion.txt");

            // When Util.ExecuteProcess returns false, the check ends as ToolFailed and the exit
            // code it reported is kept in the exitCode field for callers.
            if (!Util.ExecuteProcess(filepath, "/VID 103C /O /SILENT", null, false, 360000, out exitCode))
            {
                Log.Write("{0} failed to execute. Exit code {1}", "ASM1074.CheckPrerequisites", LogLevel.Error, EXE_FILENAME, exitCode);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                this.exitCode = exitCode;
                return false;
            }
            // A process that ran but returned anything other than ASMT_SUCCESS (0) also counts as
            // a tool failure; negative values correspond to the ASMT_ constants at the end of the
            // class.
            if (exitCode != ASMT_SUCCESS)
            {
                Log.Write("{0} returned exit code {1}", "ASM1074.CheckPrerequisites", LogLevel.Error, EXE_FILENAME, exitCode);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                this.exitCode = exitCode;
                return false;
            }
            // Check for logs
            if (!File.Exists(resultsFilepath))
            {
                // This path sets ToolFailed but leaves the exitCode field unchanged, because the
                // writer itself returned success.
                Log.Write("The log file \"{0}\" was not found.", "ASM1074.CheckPrerequisites", LogLevel.Error, resultsFilepath);
                firmwareStatus = FirmwareStatus.ToolFailed;
                return false;
            }

            Log.Write("ASM1074FW.exe succeeded!\r\nOutput:{0}", "ASM1074.CheckPrerequisites", LogLevel.Error);
            // Trim strips a trailing newline or spaces so that the split and the fixed-offset
            // substrings below see only the version text.
            string rawVersion = File.ReadAllText(resultsFilepath).Trim();

            string[] subStrings = rawVersion.Split(new char[] { ':' });
            // The file must hold exactly one colon, e.g. "0:140415030000" splits into "0" and
            // "140415030000"; no colon or several colons is rejected as ToolFailed.
            if (subStrings.Length != 2)
            {
                Log.Write("The vesion string \"{0}\" is in the incorrect format. Example: 0:140415030000", "ASM1074.CheckPrerequisites", LogLevel.Error, rawVersion);
                firmwareStatus = FirmwareStatus.ToolFailed;
                return false;
            }

            // Convert to W.X.Y.Z format.
            StringBuilder existSB = new StringBuilder();
            // The slices take characters 0-5, 6-7, 8-9 and 10-11, so "140415030000" becomes
            // "140415.03.00.00", the same shape as newVersion. A second part shorter than 12
            // characters makes Substring throw ArgumentOutOfRangeException, which leaves this
            // method.
            existSB.Append(subStrings[1].Substring(0, 6));
            existSB.Append('.');
            existSB.Append(subStrings[1].Substring(6, 2));
            existSB.Append('.');
            existSB.Append(subStrings[1].Substring(8, 2));
            existSB.Append('.');
            existSB.Append(subStrings[1].Substring(10, 2));
            this.existVersion = existSB.ToString();

            try
            {
                // System.Version drops leading zeros, so "140415.03.00.00" parses as 140415.3.0.0.
                // Against newVersion 140415.3.0.0 the two are equal, which gives UpToDate; only a
                // lower installed value gives OutOfDate.
                Version installedFWVersion = new Version(this.existVersion);
                Version latestFWVersion = new Version(this.newVersion);
                if (latestFWVersion > installedFWVersion)
                    this.firmwareStatus = FirmwareStatus.OutOfDate;
                else
                    this.firmwareStatus = FirmwareStatus.UpToDate;
            }
            catch (Exception exception)
            {
                // Non-numeric parts or a part too large for Int32 make the Version constructor
                // throw, which ends here with status Unknown and false.
                this.firmwareStatus = FirmwareStatus.Unknown;
                Log.WriteException(exception, "ASM1074.CheckPrerequisites");
                return false;
            }

            Log.Write("{0} version {1} found.", "ASM1074.CheckPrerequisites", LogLevel.Informative, this.Name, this.existVersion);
            // True means the version was read and compared, whether or not an update is needed;
            // callers read Status to tell OutOfDate from UpToDate.
            return true;
        }

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        public override void Run()
        {
            int exitCode = 0;
            string filepath = Path.Combine(toolPath, EXE_FILENAME);
            // Only the bin file name is passed, with no directory. The leading space in the string
            // does not change the arguments.
            string arguments = String.Format(" /VID 103C /U {0} /SILENT", BIN_FILENAME);

            if (!Util.ExecuteProcess(filepath, arguments, null, false, 360000, out exitCode))
            {
                Log.Write("{0} failed to execute. Exit code: {1}", "ASM1074.Run", LogLevel.Error, EXE_FILENAME, exitCode);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                this.exitCode = exitCode;
                return;
            }
            // Success sets UpToDate directly; existVersion still holds the value read by
            // CheckPrerequisites.
            if ( exitCode == ASMT_SUCCESS) {
                Log.Write("{0} succeeded!", "ASM1074.Run", LogLevel.Error, EXE_FILENAME);
                this.firmwareStatus = FirmwareStatus.UpToDate;
            }
            else
            {
                Log.Write("{0} failed to execute. Exit code: {1}", "ASM1074.Run", LogLevel.Error, EXE_FILENAME, exitCode);
                this.firmwareStatus = FirmwareStatus.ToolFailed;
                this.exitCode = exitCode;
                return;
            }
        }

        /// <summary>
        /// Checks if the ASMTFilterService driver is installed in the registry.
        /// </summary>
        /// <returns></returns>
        private bool IsFilterDriverInstalled()
        {
            try
            {
                // If the key is missing, OpenSubKey returns null and the GetValue call throws
                // NullReferenceException, which the catch turns into false.
                RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{36fc9e60-c465-11cf-8056-444553540000}");
                // UpperFilters is a multi-string value, so it comes back as string[]; the as cast
                // yields null when the value is absent or of another type.
                string[] filters = reg.GetValue("UpperFilters") as string[];

                if (filters == null)
                {
                    return false;
                }

                foreach (string filter in filters)
                {
                    // Each entry is compared whole and without regard to case, so "asmtfilter"
                    // matches but "ASMTFilter2" does not.
                    if (filter.Equals("ASMTFilter", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "ASM1074.IsFilterDriverInstalled");
                return false;
            }
        }

        private void UninstallFilterDriver()
        {
            try
            {
                // The second argument opens the key for writing, which the SetValue below
                // requires.
                RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{36fc9e60-c465-11cf-8056-444553540000}", true);
                if (reg != null)
                {
                    // The whole UpperFilters value is replaced by a list holding one empty string,
                    // so every entry in it is removed, not only ASMTFilter.
                    string[] filter = new string[] { string.Empty };
                    reg.SetValue("UpperFilters", filter);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "ASM1074.UninstallFilterDriver");
            }
        }

        /// <summary>
        /// Sets the tool's error message based on the error code returned from the tool.
        /// </summary>
        /// <param name="error"></param>
        private void SetErrorMessage(int error)
        {
            string message = string.Empty;
            // Each known negative ASMT code appends a short text to messages; codes with no case,
            // including ASMT_SUCCESS, add nothing.
            switch (error)
            {
                case ASMT_IO_ERROR:
                    messages.Add("IO error");
                    break;
                case ASMT_FWVERSION_UNMATCH:
                    messages.Add("FW version mismatch");
                    break;
                case ASMT_UNMATCH:
                    messages.Add("mismatch");
                    break;
                case ASMT_DEVICE_NOT_FOUND:
                    messages.Add("device not found");
                    break;
                case ASMT_FILE_NOT_FOUND:
                    messages.Add("file not found");
                    break;
                case ASMT_SPI_VERIFY_ERROR:
                    messages.Add("SPI verify error");
                    break;
                case ASMT_RESET_FAIL:
                    messages.Add("reset failed");
                    break;
                case ASMT_MEMORY_ALLOCATE_ERROR:
                    messages.Add("memory allocation error");
                    break;
                case ASMT_TIMEOUT:
                    messages.Add("timeout");
                    break;
                case ASMT_PARAMETER_INVALID:
                    messages.Add("invalid parameter");
                    break;
            }
            if (!message.Equals(string.Empty))
            {
                Log.Write("ASMT error: {0}", "ASM1074.SetErrorMessage", LogLevel.Error, message);
                messages.Add(message);
            }
        }

        #region Error codes

        /// <summary>
        /// The writer's exit codes: 0 for success and negative values for specific failures,
        /// compared in CheckPrerequisites, Run and SetErrorMessage.
        /// </summary>
        private const int ASMT_SUCCESS                  =  0;
        private const int ASMT_IO_ERROR                 = -1;
        private const int ASMT_FWVERSION_UNMATCH        = -2;
        private const int ASMT_UNMATCH                  = -3;
        private const int ASMT_DEVICE_NOT_FOUND         = -4;
        private const int ASMT_FILE_NOT_FOUND           = -5;
        private const int ASMT_SPI_VERIFY_ERROR         = -6;
        private const int ASMT_RESET_FAIL               = -7;
        private const int ASMT_MEMORY_ALLOCATE_ERROR    = -8;
        private const int ASMT_TIMEOUT                  = -9;
        private const int ASMT_PARAMETER_INVALID        = -10;
        #endregion
    }

}
