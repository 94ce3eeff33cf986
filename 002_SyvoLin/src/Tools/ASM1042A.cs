/*
 * Wraps two external programs for the ASM1042A firmware: one reports the installed version and the
 * other performs the update. CheckPrerequisites reads the reported version, compares it with
 * newVersion and sets the firmware status, which the caller then uses to decide whether Run is
 * needed. Run sets the status again from the updater's exit code. Both programs are looked up in
 * the tool path held by the base class.
 */
using System;
using System.IO;

namespace SyvoLin.Tools
{
    public class ASM1042A : ToolBase
    {
        //ASM104_MPTool.exe return codes
        private const int ASMT_SUCCESS = 0;
        /// <summary>
        /// Negative exit codes of the query program, turned into text by SetErrorMessage.
        /// </summary>
        private const int ASMT_IO_ERROR = -1;
        private const int ASMT_FWVERSION_UNMATCH = -2;
        private const int ASMT_UNMATCH = -3;
        private const int ASMT_DEVICE_NOT_FOUND = -4;
        private const int ASMT_FILE_NOT_FOUND = -5;
        private const int ASMT_SPI_VERIFY_ERROR = -6;
        private const int ASMT_RESET_FAIL = -7;
        private const int ASMT_MEMORY_ALLOCATE_ERROR = -8;
        private const int ASMT_TIMEOUT = -9;
        private const int ASMT_PARAMETER_INVALID = -10;

        public ASM1042A()
            : base("ASM1042A", "ASMedia ASM1042A Firmware")
        {
            // Target version, compared with the installed one as a System.Version.
            newVersion = "131025.10.11.26";
        }
        public override bool CheckPrerequisites()
        {
            int exitCode = 0;
            TextWriter tw = new StringWriter();
            // The query program runs with "/d" and its standard output is captured in tw; a
            // failure to start or finish marks the tool ToolFailed, so Program does not install
            // it.
            if (!Util.ExecuteProcess(Path.Combine(toolPath, "ASM104_MPTool.exe"), "/d", tw, 3 * 60 * 1000, out exitCode))
            {
                Log.Write("ASM104_MPTool.exe failed to execute.", "ASM1042A.CheckPrerequisites", LogLevel.Error);
                firmwareStatus = FirmwareStatus.ToolFailed;
                return false;
            }
            // Output is split on either CR or LF with empty entries dropped, so both line-ending
            // styles work.
            string[] lines = tw.ToString().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                if (line.StartsWith("Version-->", StringComparison.InvariantCultureIgnoreCase))
                {
                    string[] parts = line.Split(new char[] { '>' });
                    if (parts.Length != 2)
                    {
                        break;
                    }
                    existVersion = parts[1].Replace('_', '.');
                    break;
                }
            }
            // The version line is read before the exit code is checked, but a nonzero code still
            // makes the status Unknown, which Program treats as needing an install.
            if (exitCode != ASMT_SUCCESS)
            {
                firmwareStatus = FirmwareStatus.Unknown;
                return false;
            }
            try
            {
                // System.Version needs two to four numeric parts; anything else throws and the
                // status becomes Unknown.
                System.Version installedFWVersion = new System.Version(existVersion);
                // Only a strictly newer target makes the tool OutOfDate; an equal or newer
                // installed version counts as UpToDate.
                if (new System.Version(newVersion) > installedFWVersion)
                {
                    firmwareStatus = FirmwareStatus.OutOfDate;
                }
                else
                {
                    firmwareStatus = FirmwareStatus.UpToDate;
                }
            }
            catch (Exception exc)
            {
                firmwareStatus = FirmwareStatus.Unknown;
                Log.WriteException(exc, "ASM1042A.CheckPrerequisites");
                return false;
            }

            Log.Write("{0} version {1} found.", "ASM1042A.CheckPrerequisites", LogLevel.Informative, Name, existVersion);
            return true;
        }
        /// <summary>
        /// Runs the updater silently with "/s"; Program calls this only for tools left OutOfDate or
        /// Unknown.
        /// </summary>
        public override void Run()
        {
            TextWriter tw = new StringWriter();
            int exitCode = 0;

            // A three minute timeout, written as 3 * 60 * 1000 ms. Only exit code 0 marks the
            // firmware as UpToDate.
            if (!Util.ExecuteProcess(Path.Combine(toolPath, "HP_104xFWUpg1525_131025101126V3.exe"), "/s", tw, 3 * 60 * 1000, out exitCode))
            {
                Log.Write("ASM104_MPTool.exe failed to execute.", "ASM1042A.Run", LogLevel.Error);
                // Returning here keeps the status from CheckPrerequisites, which Program then
                // reports as an update failure.
                return;
            }
            if (exitCode != ASMT_SUCCESS)
            {
                Log.Write("HP_104xFWUpg1525_131025101126V3.exe failed with exit code {0}.", "ASM1042A.Run", LogLevel.Error, exitCode);
                firmwareStatus = FirmwareStatus.ToolFailed;
                // Stored in the base-class field of the same name; "this." tells it apart from the
                // local.
                this.exitCode = exitCode;
                return;
            }
            firmwareStatus = FirmwareStatus.UpToDate;
        }
        private void SetErrorMessage(int error)
        {
            string outputMessage = string.Empty;
            // Each known code adds one message to the shared list; an unknown code adds nothing.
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
            if (!outputMessage.Equals(string.Empty))
            {
                Log.Write("ASMT error: {0}", "ASM1042A.SetErrorMessage", LogLevel.Error, outputMessage);
                messages.Add(outputMessage);
            }
            return;
        }
    }
}
