using SyvoLin;
using SyvoLin.Tools;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FwUpdater.Tests
{
    public class SyvoLinTests
    {
        static readonly string SyvoLinExe = Dock.Built("002_SyvoLin", "SyvoLin.exe");
        static readonly string SyvoLinLog = Dock.Built("002_SyvoLin", "SyvoLin.log");
        static readonly string Cmd = Dock.Built("003_ThunderboltDeviceUpdaterCmd", "ThunderboltUpdaterDevice.CMD.exe");

        static void AssertAllFlashed(Dock dock)
        {
            // These are the states each tool is expected to leave after flashing, the same values
            // the up-to-date checks accept.
            Assert.Equal("131025_10_11_26", dock.State("ASM1042A"));
            Assert.Equal("140415030000", dock.State("ASM1074"));
            Assert.Equal("14-0D-38", dock.State("ConexantAudio"));
            Assert.Equal("3.12.006", dock.State("SynapticsDisplayPort"));
        }

        // The dock's Thunderbolt firmware is current, so no run waits for the updater's flash.
        static void ThunderboltCurrent(Dock dock)
        {
            dock.MakeThunderbolt("../tbt-device-0.bin", "27 313 8190");
        }

        [Fact]
        public void Silent_mode_flashes_every_chip_then_finds_all_up_to_date()
        {
            using (var dock = new Dock())
            {
                int exitCode;
                // -s runs without the window, and -l makes it write the SyvoLin.log read below.
                dock.Run(SyvoLinExe, "-s -l", out exitCode);
                Assert.Equal(0, exitCode);
                AssertAllFlashed(dock);
                Assert.Contains("Firmware Version: 27.0.3.1.3", dock.Run(Cmd, "-d"));
                // A fresh dock is out of date, so the first run installs every chip, including the
                // dock firmware.
                Assert.Contains("Installing firmware for IntelT3Dock", File.ReadAllText(SyvoLinLog));

                dock.Run(SyvoLinExe, "-s -l", out exitCode);
                Assert.Equal(0, exitCode);
                // The second run finds nothing to install, and its log has no install lines, so
                // each run rewrites the log instead of adding to it.
                Assert.DoesNotContain("Installing firmware", File.ReadAllText(SyvoLinLog));
            }
        }

        [Fact]
        public void Silent_mode_reports_device_not_ready_when_the_DisplayPort_chip_is_missing()
        {
            using (var dock = new Dock())
            {
                ThunderboltCurrent(dock);
                File.Delete(Path.Combine(dock.Dir, "SynapticsDisplayPort.state"));
                int exitCode;
                dock.Run(SyvoLinExe, "-s", out exitCode);
                // A chip with no state file counts as not found, and silent mode exits with 2 for
                // it.
                Assert.Equal(2, exitCode);
            }
        }

        [Fact]
        public void Help_prints_usage()
        {
            using (var dock = new Dock())
            {
                int exitCode;
                Assert.Contains("-l:[alt log path]", dock.Run(SyvoLinExe, "-?", out exitCode));
                Assert.Equal(0, exitCode);
            }
        }

        [Fact]
        public void Log_path_with_a_drive_letter_gets_a_copy_of_the_log_that_the_next_run_overwrites()
        {
            using (var dock = new Dock())
            {
                ThunderboltCurrent(dock);
                // Mono on Linux takes C:\copy.log as the file copy.log in the folder "C:", and it
                // splits the arguments as a shell does, hence the quotes.
                string copy = Path.Combine(dock.WorkDir, "C:", "copy.log");
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                int exitCode;
                dock.Run(SyvoLinExe, @"-s '-l:C:\copy.log'", out exitCode);
                Assert.Equal(0, exitCode);
                // The copy exists after a run that installed the ASM1042A firmware.
                Assert.Contains("Installing firmware for ASM1042A", File.ReadAllText(copy));

                dock.Run(SyvoLinExe, @"-s '-l:C:\copy.log'", out exitCode);
                Assert.Equal(0, exitCode);
                Assert.Contains("Checking prerequisites for ASM1042A", File.ReadAllText(copy));
                // After the second run the copy holds only that run's checks, so it was
                // overwritten, not appended to.
                Assert.DoesNotContain("Installing firmware", File.ReadAllText(copy));
            }
        }

        [Fact]
        public void Window_with_auto_advance_installs_and_closes()
        {
            using (var dock = new Dock())
            {
                ThunderboltCurrent(dock);
                int exitCode;
                dock.Run(SyvoLinExe, "-a", out exitCode);
                Assert.Equal(0, exitCode);
                AssertAllFlashed(dock);
            }
        }

        // Clicks the window's button at x until the program ends; gives its exit code.
        static int ClickUntilClosed(Dock dock, int x)
        {
            // Started like Dock.Run but without redirecting output, so nothing here has to read
            // the child's stdout while clicking.
            var startInfo = new ProcessStartInfo(Path.Combine(Dock.Root, "stubs/on-dock"), "\"" + dock.Dir + "\" mono \"" + SyvoLinExe + "\" -l")
            {
                UseShellExecute = false,
                WorkingDirectory = dock.WorkDir
            };
            using (var process = Process.Start(startInfo))
            {
                // Waits up to about sixty seconds in one-second steps, clicking again each round
                // until the program exits.
                for (int i = 0; i < 60 && !process.WaitForExit(1000); i++)
                {
                    int searchExit;
                    // The window is found by its title, and an empty result means it is not
                    // showing yet.
                    string window = Dock.Start("xdotool", "search --name \"Firmware Multi-installer\"", dock.WorkDir, out searchExit).Trim();
                    if (window != "")
                        Dock.Start("xdotool", "mousemove --window " + window + " " + x + " 224 click 1", dock.WorkDir, out searchExit);
                }
                // If the program never ended, this fails the test before ExitCode is read.
                Assert.True(process.WaitForExit(1000));
                return process.ExitCode;
            }
        }

        [Fact]
        public void Window_installs_on_the_button_which_then_closes_it()
        {
            using (var dock = new Dock())
            {
                ThunderboltCurrent(dock);
                // x 680 is the install button, and a click after the install closes the window.
                Assert.Equal(0, ClickUntilClosed(dock, 680));
                AssertAllFlashed(dock);
            }
        }

        [Fact]
        public void Window_cancel_installs_nothing_and_exits_8()
        {
            using (var dock = new Dock())
            {
                // x 770 cancels: the exit code is 8, ASM1042A keeps its seeded state, and the log
                // records the cancel.
                Assert.Equal(8, ClickUntilClosed(dock, 770));
                Assert.Equal("131025_10_11_20", dock.State("ASM1042A"));
                Assert.Contains("User cancelled installation.", File.ReadAllText(SyvoLinLog));
            }
        }
    }
}
