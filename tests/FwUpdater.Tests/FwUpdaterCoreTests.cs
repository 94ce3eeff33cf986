using FwUpdateAPI;
using FwUpdaterCore;
using IXVEVO;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FwUpdater.Tests
{
    public class FwUpdaterCoreTests
    {
        /// <summary>
        /// The example program is built in the same configuration as these tests.
        /// </summary>
        static readonly string Example = Dock.Built("001_FwUpdaterCore/example", "FwUpdaterCore.Example.exe");

        [Fact]
        public void Display_prints_the_host_controller_version_from_its_image()
        {
            using (var dock = new Dock())
            {
                Assert.Contains("Thunderbolt Host Controller - Firmware Version: 20.0.2.0.1", dock.Run(Example, "-d"));
            }
        }

        [Fact]
        public void ModelId_prints_the_host_controller_model_id()
        {
            using (var dock = new Dock())
            {
                Assert.Contains("Thunderbolt Host Controller - Model ID: 15EB", dock.Run(Example, "-m"));
            }
        }

        [Fact]
        public void Update_flashes_the_image_in_bin_that_fits_and_cold_resets_the_DisplayPort_controller()
        {
            using (var dock = new Dock())
            {
                Directory.CreateDirectory(Path.Combine(dock.WorkDir, "bin"));
                // The bin folder mixes a text file and an image for another device id with the
                // image for 15EB, the host's model id, so -u has to pass over the first two.
                File.WriteAllText(Path.Combine(dock.WorkDir, "bin/readme.txt"), "not an image");
                dock.MakeThunderbolt("bin/other.bin", "22 202 1234");
                dock.MakeThunderbolt("bin/host.bin", "21 202 15EB");

                Assert.Contains("Updated with bin/host.bin", dock.Run(Example, "-u"));
                // 21.0.2.0.2 comes from the NVM 21 and PD 202 written into host.bin.
                Assert.Contains("Firmware Version: 21.0.2.0.2", dock.Run(Example, "-d"));
                // The example runs under Mono with its registry kept as files in the dock's
                // registry folder, and the update must leave a DpControllerColdReset value under
                // this key.
                string bios = Path.Combine(dock.Dir, "registry/LocalMachine/software/contoso/bios/values.xml");
                Assert.Contains("<value name=\"DpControllerColdReset\"", File.ReadAllText(bios));

                // host22.bin lies outside bin, so it gets flashed only because --file names it.
                dock.MakeThunderbolt("host22.bin", "22 203 15EB");
                Assert.Contains("Updated with host22.bin", dock.Run(Example, "-u --file host22.bin"));
                Assert.Contains("Firmware Version: 22.0.2.0.3", dock.Run(Example, "-d"));
            }
        }

        [Fact]
        public void Help_lists_every_command_and_an_unknown_command_is_refused()
        {
            using (var dock = new Dock())
            {
                string help = dock.Run(Example, "-h");
                foreach (string command in new[] { "-d, --display", "-m, --modelid", "-u, --update", "-h, --help" })
                    Assert.Contains(command, help);
                // Trim drops the newline, so the output must be exactly this message and nothing
                // else.
                Assert.Equal("Command is not recognized.", dock.Run(Example, "-x").Trim());
            }
        }

        [Fact]
        public void ControllersInfo_lists_host_and_device_controllers_apart()
        {
            using (var dock = new Dock())
            {
                dock.UseInProcess();
                Assert.Equal(new[] { "Thunderbolt Host Controller" }, HostControllersInfo.GetControllersDescriptions());
                Assert.Equal(new[] { "15EB" }, HostControllersInfo.GetControllersModelIds());
                Assert.Equal(new[] { "Thunderbolt Device Controller" }, DeviceControllersInfo.GetControllersDescriptions());
                Assert.Equal(new[] { "8190" }, DeviceControllersInfo.GetControllersModelIds());
            }
        }

        [Fact]
        public void CommandLineParser_refuses_a_missing_or_unknown_command_and_an_unknown_parameter()
        {
            Assert.Equal("No command is given.", Assert.Throws<Exception>(() => new CommandLineParser(new string[0]).Parse()).Message);
            Assert.Equal("Command is not recognized.", Assert.Throws<Exception>(() => new CommandLineParser(new[] { "-x" }).Parse()).Message);
            Assert.Equal("Paarmater is not recognized", Assert.Throws<Exception>(() => new CommandLineParser(new[] { "-d", "--bogus" }).Parse()).Message);

            // --update maps to the short form -u, and parameters still lists --file when it was
            // not given, with IsSet false.
            var option = new CommandLineParser(new[] { "--update", "--reboot" }).Parse();
            Assert.Equal("-u", option.shortCommand);
            Assert.True(option.parameters.Single(p => p.Param == "--reboot").IsSet);
            Assert.False(option.parameters.Single(p => p.Param == "--file").IsSet);
        }

        [Fact]
        public void FwFileInfoSource_finds_the_digital_section_at_0x0_or_else_at_0x1000()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The buffer is long enough to hold pointer bytes at 0x1000, and 00 20 there read
                // little-endian as 0x2000.
                var image = new byte[0x1004];
                image[0x1000] = 0x00; image[0x1001] = 0x20;
                File.WriteAllBytes(file, image);
                // The zeros at 0x0 are not a valid pointer, so the offset comes from 0x1000.
                Assert.Equal(0x2000u, new FwFileInfoSource(file).GetDigitalSectionOffset());

                // All FF at 0x0 is refused as well, so the result is still 0x2000.
                image[0] = 0xFF; image[1] = 0xFF; image[2] = 0xFF;
                File.WriteAllBytes(file, image);
                Assert.Equal(0x2000u, new FwFileInfoSource(file).GetDigitalSectionOffset());

                // 00 01 00 at 0x0 is a valid pointer, read as 0x100, and it is used without
                // looking at 0x1000.
                image[0] = 0x00; image[1] = 0x01; image[2] = 0x00;
                File.WriteAllBytes(file, image);
                Assert.Equal(0x100u, new FwFileInfoSource(file).GetDigitalSectionOffset());

                // With both pointers zero the lookup throws a TbtException carrying
                // ERROR_SDK_32B_AC_FOUND instead of returning an offset.
                File.WriteAllBytes(file, new byte[0x1004]);
                Assert.Equal(TbtStatus.ERROR_SDK_32B_AC_FOUND, Assert.Throws<TbtException>(() => new FwFileInfoSource(file).GetDigitalSectionOffset()).ErrorCode);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ValidPointer_refuses_zero_and_all_FF_in_the_pointer_bytes()
        {
            // The second argument is the pointer width in bytes. A value is refused when those
            // bytes are all zero or all FF, so 0xFFFF00 passes, and 0x01FFFFFF passes at width 4.
            Assert.False(FwFileInfoSource.ValidPointer(0, 3));
            Assert.False(FwFileInfoSource.ValidPointer(0xFFFFFF, 3));
            Assert.True(FwFileInfoSource.ValidPointer(0xFFFF00, 3));
            Assert.True(FwFileInfoSource.ValidPointer(0x01FFFFFF, 4));
        }

        [Fact]
        public void FwVersion_reads_NVM_and_PD_versions_and_an_image_without_the_policy_key_has_no_PD_version()
        {
            Assert.Equal("0.3.1.3", FwVersion.ParseFWVersion(313));
            Assert.Equal("1.4.2.9", FwVersion.ParseFWVersion(51429));
            using (var dock = new Dock())
            {
                dock.UseInProcess();
                var device = SdkTbtBase.GetControllers().Single(c => !c.IsHost);
                Assert.Equal("18.0.3.1.3", FwVersion.GetNvmAndPDVersion(device));

                string image = Path.Combine(dock.Dir, "tbt-device-0.bin");
                var bytes = File.ReadAllBytes(image);
                // Clearing this one byte of the seeded device image is how this test removes the
                // policy key, after which the PD part of the version comes back empty.
                bytes[0x100 + 0x180 + 10] = 0;
                File.WriteAllBytes(image, bytes);
                Assert.Equal("", FwVersion.GetDpVersion(device));
                // With no PD version, the controller's Version keeps only the NVM part and its
                // dot.
                Assert.Equal("18.", DeviceControllers.Instance.Controllers[0].Version);
            }
        }

        [Fact]
        public void FirmwareInfo_is_equal_only_when_every_field_is()
        {
            var a = new FirmwareInfo { name = "dock", result = HPFI_RESULT.SUCCESS, version = new Version(1, 2), errorMsg = "" };
            var b = a;
            Assert.True(a == b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            // A separate Version object with the same numbers keeps the two equal, so version is
            // compared by value.
            b.version = new Version(1, 2);
            Assert.True(a.Equals((object)b));
            b.errorMsg = "failed";
            Assert.True(a != b);
            // Comparing with an object of another type gives false.
            Assert.False(a.Equals("dock"));
        }

        [Fact]
        public void VersionAttribute_parses_its_number_and_leaves_0_for_text()
        {
            // Reads the attribute placed on the IFirmwareInstall type and expects its version to
            // parse as 1.
            var attribute = (VersionAttribute)Attribute.GetCustomAttribute(typeof(IFirmwareInstall), typeof(VersionAttribute));
            Assert.Equal(1, attribute.Version);
            // Text that is not a number leaves the version at 0, which ToString shows.
            Assert.Equal("0", new VersionAttribute("one").ToString());
        }
    }
}
