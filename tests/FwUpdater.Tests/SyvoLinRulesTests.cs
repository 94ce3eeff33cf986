using SyvoLin;
using SyvoLin.Tools;
using System.IO;
using Xunit;

namespace FwUpdater.Tests
{
    public class SyvoLinRulesTests
    {
        [Fact]
        public void ExtendedVersion_parses_five_numbers_and_compares_them()
        {
            ExtendedVersion version;
            // TryParse needs exactly five parts, and each must be a non-negative number.
            Assert.True(ExtendedVersion.TryParse("27.0.3.1.3", out version));
            Assert.Equal("27.0.3.1.3", version.ToString());
            Assert.False(ExtendedVersion.TryParse("27.0.3.1", out version));
            Assert.False(ExtendedVersion.TryParse("27.0.3.1.x", out version));
            Assert.False(ExtendedVersion.TryParse("27.0.-3.1.3", out version));

            var older = new ExtendedVersion(27, 0, 3, 0, 9);
            var newer = new ExtendedVersion(27, 0, 3, 1, 0);
            Assert.True(older < newer);
            Assert.True(newer > older);
            Assert.False(newer < older);
            // The third argument limits how many leading parts are compared. The first three are
            // equal, so the result is 0. With four, 0 against 1 decides the result, and the fifth
            // part's 9 against 0 never counts.
            Assert.Equal(0, ExtendedVersion.Compare(older, newer, 3));
            Assert.Equal(-1, ExtendedVersion.Compare(older, newer, 4));
        }

        [Fact]
        public void CompareFivePartVersion_stops_after_maxParts_and_compares_all_five_otherwise()
        {
            // Parts are compared from the first. Here 2 against 3 gives -1 even though the third
            // part, 9, is larger. With maxParts 1 only the equal first parts count, giving 0.
            Assert.Equal(-1, Util.CompareFivePartVersion(1, 2, 9, 0, 0, 1, 3, 0, 0, 0, 5));
            Assert.Equal(0, Util.CompareFivePartVersion(1, 2, 9, 0, 0, 1, 3, 0, 0, 0, 1));
            // maxParts 0 compares all five parts, so 6 against 5 gives 1, while 4 stops before
            // that part.
            Assert.Equal(1, Util.CompareFivePartVersion(new[] { 1, 2, 3, 4, 6 }, new[] { 1, 2, 3, 4, 5 }, 0));
            Assert.Equal(0, Util.CompareFivePartVersion(new[] { 1, 2, 3, 4, 6 }, new[] { 1, 2, 3, 4, 5 }, 4));
        }

        [Fact]
        public void ExecuteProcess_fails_for_a_missing_program_and_DelTree_takes_a_relative_path()
        {
            string currentDir = Directory.GetCurrentDirectory();
            using (var dock = new Dock())
            {
                int exitCode;
                // A program that does not exist gives false rather than an exception.
                Assert.False(Util.ExecuteProcess(Path.Combine(dock.Dir, "missing.exe"), "", 1000, out exitCode));

                Directory.SetCurrentDirectory(dock.WorkDir);
                try
                {
                    Directory.CreateDirectory("tree/sub");
                    File.WriteAllText("tree/sub/file", "x");
                    // DelTree gets a relative path, resolved against the working folder set above,
                    // and must remove the folder together with its contents.
                    Util.DelTree("tree");
                    Assert.False(Directory.Exists(Path.Combine(dock.WorkDir, "tree")));
                }
                finally
                {
                    Directory.SetCurrentDirectory(currentDir);
                }
            }
        }

        [Fact]
        public void LogLevel_parses_names_and_orders_by_verbosity()
        {
            Assert.True(LogLevel.FromString("verbose") == LogLevel.Verbose);
            // An unknown name gives Unassigned instead of throwing.
            Assert.Equal("Unassigned", LogLevel.FromString("loud").ToString());
            Assert.Equal('E', LogLevel.Error.ToChar());
            // Verbose sorts above Informative, and Required sorts at or below Fatal.
            Assert.True(LogLevel.Verbose > LogLevel.Informative);
            Assert.True(LogLevel.Required <= LogLevel.Fatal);
            Assert.False(LogLevel.Informative >= LogLevel.Verbose);
        }

        /// <summary>
        /// Sets up a chip by writing its state text in the dock folder, or by deleting the file
        /// when state is null, then runs the check and returns the status. The same tool object can
        /// be checked again with new state.
        /// </summary>
        static FirmwareStatus Check(ITool tool, Dock dock, string chip, string state)
        {
            string file = Path.Combine(dock.Dir, chip + ".state");
            if (state == null)
                File.Delete(file);
            else
                File.WriteAllText(file, state);
            tool.CheckPrerequisites();
            return tool.Status;
        }

        [Fact]
        public void IntelT3Dock_tells_the_dock_type_from_its_version()
        {
            using (var dock = new Dock())
            {
                dock.UseInProcess();
                // Each row pins both Status and NewVersion. Rows for device id 8190 aim at
                // 27.0.3.1.3 and rows for 0E56 at 27.0.4.2.9. The failing rows and the 0E56 row at
                // PD 500 keep 27.0.x.x.x, and an NVM of 1A fails.
                var cases = new[]
                {
                    new { Image = "18 313 8190", Status = FirmwareStatus.OutOfDate, New = "27.0.3.1.3" },
                    new { Image = "18 429 0E56", Status = FirmwareStatus.OutOfDate, New = "27.0.4.2.9" },
                    new { Image = "27 313 8190", Status = FirmwareStatus.UpToDate, New = "27.0.3.1.3" },
                    new { Image = "27 420 0E56", Status = FirmwareStatus.OutOfDate, New = "27.0.4.2.9" },
                    new { Image = "27 500 0E56", Status = FirmwareStatus.UpToDate, New = "27.0.x.x.x" },
                    new { Image = "27 200 0E56", Status = FirmwareStatus.ToolFailed, New = "27.0.x.x.x" },
                    new { Image = "1A 313 8190", Status = FirmwareStatus.ToolFailed, New = "27.0.x.x.x" },
                };
                foreach (var c in cases)
                {
                    // ../ from the working folder writes over the dock's own device image, so each
                    // row changes what the tool reads.
                    dock.MakeThunderbolt("../tbt-device-0.bin", c.Image);
                    var tool = new IntelT3Dock();
                    tool.CheckPrerequisites();
                    tool.Cleanup();
                    // Joining status and version into one string makes a failing row show both
                    // values.
                    Assert.Equal(c.Status + " " + c.New, tool.Status + " " + tool.NewVersion);
                }

                // Without the device image there is no dock, which must give DeviceNotFound.
                File.Delete(Path.Combine(dock.Dir, "tbt-device-0.bin"));
                var noDock = new IntelT3Dock();
                noDock.CheckPrerequisites();
                noDock.Cleanup();
                Assert.Equal(FirmwareStatus.DeviceNotFound, noDock.Status);
            }
        }

        [Fact]
        public void ASMedia_tools_read_their_versions_and_report_a_missing_chip_or_bad_line()
        {
            using (var dock = new Dock())
            {
                dock.UseInProcess();
                var asm1042a = new ASM1042A();
                Assert.Equal(FirmwareStatus.OutOfDate, Check(asm1042a, dock, "ASM1042A", "131025_10_11_20"));
                // Underscores in the state become dots.
                Assert.Equal("131025.10.11.20", asm1042a.ExistVersion);
                Assert.Equal(FirmwareStatus.UpToDate, Check(asm1042a, dock, "ASM1042A", "131025_10_11_26"));
                var noVersion = new ASM1042A();
                // A fresh ASM1042A with no chip reports Unknown, and running it afterwards fails.
                Assert.Equal(FirmwareStatus.Unknown, Check(noVersion, dock, "ASM1042A", null));
                noVersion.Run();
                Assert.Equal(FirmwareStatus.ToolFailed, noVersion.Status);

                var asm1074 = new ASM1074();
                Assert.Equal(FirmwareStatus.OutOfDate, Check(asm1074, dock, "ASM1074", "140101030000"));
                // The 12-digit state is shown as six digits followed by three pairs.
                Assert.Equal("140101.03.00.00", asm1074.ExistVersion);
                Assert.Equal(FirmwareStatus.UpToDate, Check(asm1074, dock, "ASM1074", "140415030000"));
                // A line with anything in front of the digits is refused as ToolFailed.
                Assert.Equal(FirmwareStatus.ToolFailed, Check(asm1074, dock, "ASM1074", "1:140415030000"));
                // Unlike ASM1042A, a missing ASM1074 gives ToolFailed with a non-zero ExitCode.
                Assert.Equal(FirmwareStatus.ToolFailed, Check(asm1074, dock, "ASM1074", null));
                Assert.NotEqual(0, asm1074.ExitCode);
                asm1074.Run();
                Assert.Equal(FirmwareStatus.ToolFailed, asm1074.Status);
                asm1042a.Cleanup();
                asm1074.Cleanup();
            }
        }

        [Fact]
        public void Audio_and_DisplayPort_tools_read_their_versions_and_report_failures()
        {
            using (var dock = new Dock())
            {
                dock.UseInProcess();
                var audio = new ConexantAudio();
                Assert.Equal(FirmwareStatus.OutOfDate, Check(audio, dock, "ConexantAudio", "14-0D-33"));
                // The state 14-0D-33 is expected to read as version 1.02.
                Assert.Equal("1.02", audio.ExistVersion);
                Assert.Equal(FirmwareStatus.UpToDate, Check(audio, dock, "ConexantAudio", "14-0D-38"));
                // An unknown, malformed or missing version gives OutOfDate with the text detection
                // unavailable, so these cases count as needing an update rather than as failures.
                // The loop starts right after an UpToDate check, which shows that each check
                // replaces the earlier result.
                foreach (string state in new[] { "14-0D-99", "14-0D-38 = 1", null })
                {
                    Assert.Equal(FirmwareStatus.OutOfDate, Check(audio, dock, "ConexantAudio", state));
                    Assert.Equal("detection unavailable", audio.ExistVersion);
                }
                audio.Run();
                Assert.Equal(FirmwareStatus.ToolFailed, audio.Status);

                var displayPort = new SynapticsDisplayPort();
                Assert.Equal(FirmwareStatus.OutOfDate, Check(displayPort, dock, "SynapticsDisplayPort", "3.10.002"));
                Assert.Equal(FirmwareStatus.UpToDate, Check(displayPort, dock, "SynapticsDisplayPort", "3.12.006"));
                // A version that cannot be parsed fails the tool, while a missing chip gives
                // DeviceNotFound.
                Assert.Equal(FirmwareStatus.ToolFailed, Check(displayPort, dock, "SynapticsDisplayPort", "3.x"));
                Assert.Equal(FirmwareStatus.DeviceNotFound, Check(displayPort, dock, "SynapticsDisplayPort", null));
                displayPort.Run();
                Assert.Equal(FirmwareStatus.ToolFailed, displayPort.Status);
                audio.Cleanup();
                displayPort.Cleanup();
            }
        }
    }
}
