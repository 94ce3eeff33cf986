using System.IO;
using ThunderboltDeviceUpdaterCmd;
using ThunderboltDeviceUpdaterCmd.Properties;
using Xunit;

namespace FwUpdater.Tests
{
    public class UpdaterCmdTests
    {
        static readonly string Cmd = Dock.Built("003_ThunderboltDeviceUpdaterCmd", "ThunderboltUpdaterDevice.CMD.exe");
        const string Trump = "bin/HP_TBT3_Dock_rev27_0_3_1_3_SSID8190_W_TI_01_07_00_04_SEC1_sign.bin";
        const string TrumpPlus = "bin/HP_TBT3_Dock_rev27_0_4_2_9_SSID0E56_W_TI__01_07_00_04_SEC1_sign.bin";

        [Fact]
        public void Display_prints_the_dock_version_and_writes_it_to_version_txt()
        {
            using (var dock = new Dock())
            {
                int exitCode;
                string output = dock.Run(Cmd, "-d", out exitCode);
                Assert.Equal(0, exitCode);
                Assert.Contains("Contoso Thunderbolt(TM) Device Update Utility 1.0", output);
                Assert.Contains("Thunderbolt Device Controller - Firmware Version: 18.0.3.1.3", output);
                // -d also writes the version line on its own into version.txt and logs it to
                // updater.log in the working folder.
                Assert.Equal(new[] { "Thunderbolt Device Controller - Firmware Version: 18.0.3.1.3" }, File.ReadAllLines(Path.Combine(dock.WorkDir, "version.txt")));
                Assert.Contains("18.0.3.1.3", File.ReadAllText(Path.Combine(dock.WorkDir, "updater.log")));
            }
        }

        [Fact]
        public void Ssid_prints_the_dock_model_id()
        {
            using (var dock = new Dock())
            {
                Assert.Contains("Thunderbolt Device Controller - SSID: 8190", dock.Run(Cmd, "--ssd"));
            }
        }

        [Fact]
        public void Update_flashes_the_image_in_bin_that_fits_the_dock()
        {
            using (var dock = new Dock())
            {
                dock.MakeImages("bin");
                int exitCode;
                // -u without a file picks the image in bin whose SSID matches the dock.
                Assert.Contains("Firmware updated with " + Trump, dock.Run(Cmd, "-u", out exitCode));
                Assert.Equal(0, exitCode);
                Assert.Contains("Firmware Version: 27.0.3.1.3", dock.Run(Cmd, "-d"));
            }
        }

        [Fact]
        public void Update_with_reboot_and_a_file_flashes_it_and_asks_for_a_restart()
        {
            using (var dock = new Dock())
            {
                dock.MakeImages("bin");
                int exitCode;
                string output = dock.Run(Cmd, "-u -r " + Trump, out exitCode);
                Assert.Equal(0, exitCode);
                Assert.Contains("Windows will reboot in 15 sec", output);
                // The 15 in the message and the /t 15 passed to shutdown are the same delay.
                Assert.Equal("shutdown.exe /r /t 15", File.ReadAllText(Path.Combine(dock.Dir, "shutdown.log")).Trim());
                Assert.Contains("Firmware Version: 27.0.3.1.3", dock.Run(Cmd, "-d"));
            }
        }

        [Fact]
        public void Update_exits_1_when_no_image_fits_and_2_when_the_given_image_is_refused()
        {
            using (var dock = new Dock())
            {
                int exitCode;
                // Before MakeImages there is no bin folder, so no image fits and the exit code is
                // 1.
                Assert.Contains("No firmware image in ./bin fits SSID 8190", dock.Run(Cmd, "-u", out exitCode));
                Assert.Equal(1, exitCode);

                dock.MakeImages("bin");
                string output = dock.Run(Cmd, "--update --reboot " + TrumpPlus, out exitCode);
                // The flash refuses a named image for another SSID with exit code 2, and --reboot
                // is then skipped, so no shutdown call is logged.
                Assert.Equal(2, exitCode);
                Assert.Contains("failed: Thunderbolt SDK error: ERROR_IMAGE_FOR_OTHER_CONTROLLER", output);
                Assert.DoesNotContain("reboot in", output);
                Assert.False(File.Exists(Path.Combine(dock.Dir, "shutdown.log")));
            }
        }

        [Fact]
        public void Bad_arguments_print_usage_and_exit_1()
        {
            using (var dock = new Dock())
            {
                int exitCode;
                // -d takes no further argument, so the extra word is refused.
                Assert.Contains("Update Utility Usage", dock.Run(Cmd, "-d extra", out exitCode));
                Assert.Equal(1, exitCode);
            }
        }

        [Fact]
        public void Unsupported_PC_or_no_dock_gives_a_message_and_exit_1()
        {
            using (var dock = new Dock())
            {
                int exitCode;
                // Removing the device image leaves no dock to find.
                File.Delete(Path.Combine(dock.Dir, "tbt-device-0.bin"));
                Assert.Contains("No Contoso compatible devices found. Exiting.", dock.Run(Cmd, "-d", out exitCode));
                Assert.Equal(1, exitCode);

                // Deleting the dock's file-based registry makes the machine fail the system check.
                Directory.Delete(Path.Combine(dock.Dir, "registry"), true);
                Assert.Contains("This utility is for use on Contoso systems only.", dock.Run(Cmd, "-d", out exitCode));
                Assert.Equal(1, exitCode);
            }
        }

        [Fact]
        public void GetCommand_accepts_each_documented_form_and_refuses_the_rest()
        {
            // Accepted forms are each command alone, an update with an image, and -r placed
            // between the update command and the image.
            foreach (var args in new[] { new[] { "-d" }, new[] { "--ssd" }, new[] { "-u" }, new[] { "-u", "image.bin" },
                                         new[] { "--update", "--reboot" }, new[] { "-u", "-r", "image.bin" } })
                Assert.True(new DeviceCmdlineRunner().GetCommand(args), string.Join(" ", args));
            // Refused forms are no arguments, an unknown command, -r after the image or with -s,
            // and any argument past the image.
            foreach (var args in new[] { new string[0], new[] { "-x" }, new[] { "-s", "-r" }, new[] { "-u", "image.bin", "-r" },
                                         new[] { "-u", "-r", "image.bin", "more" } })
                Assert.False(new DeviceCmdlineRunner().GetCommand(args), string.Join(" ", args));
        }

        [Fact]
        public void AppNameAndVersion_shows_major_and_minor_for_a_customer_release_and_the_full_version_otherwise()
        {
            Assert.Equal("Contoso Thunderbolt(TM) Device Update Utility 1.0", DeviceCmdlineAppSettings.Instance.AppNameAndVersion);
            // Settings.Default is shared by the whole process, so the value is restored in
            // finally. The same Instance gives both strings, so the name is worked out on each
            // read.
            Settings.Default["IsCustomerReleased"] = false;
            try
            {
                Assert.Equal("Contoso Thunderbolt(TM) Device Update Utility 1.0.0.0", DeviceCmdlineAppSettings.Instance.AppNameAndVersion);
            }
            finally
            {
                Settings.Default["IsCustomerReleased"] = true;
            }
        }
    }
}
