// Stand-in dock maker, not part of the product. It writes the firmware images that SyvoLin
// embeds, and seeds a stand-in dock folder: the chip states of the stand-in chip tools, a host
// and a device Thunderbolt controller for the stand-in SDK, and the PC's registry seed.
//   StandinDock.exe images <dir>
//   StandinDock.exe seed <dir>
//   StandinDock.exe tbt <file> <NVM version, hex> <PD version, decimal> <device id, hex>
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;

namespace StandinDock
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "images")
            {
                Directory.CreateDirectory(args[1]);
                WriteThunderbolt(Path.Combine(args[1], "HP_TBT3_Dock_rev27_0_3_1_3_SSID8190_W_TI_01_07_00_04_SEC1_sign.bin"), 0x27, 313, 0x8190);
                WriteThunderbolt(Path.Combine(args[1], "HP_TBT3_Dock_rev27_0_4_2_9_SSID0E56_W_TI__01_07_00_04_SEC1_sign.bin"), 0x27, 429, 0x0E56);
                // ASM1074 configuration image: magic, then the version as six BCD bytes.
                File.WriteAllBytes(Path.Combine(args[1], "Config_140415_03_00_00.bin"),
                    new byte[] { 0x41, 0x53, 0x4D, 0x54, 0x14, 0x04, 0x15, 0x03, 0x00, 0x00 });
                // Synaptics EEPROM image: magic, then major, minor and the build as a 16-bit word.
                File.WriteAllBytes(Path.Combine(args[1], "Vmm3320_fw_Trump_Ver3_12_006.eeprom"),
                    new byte[] { 0x53, 0x59, 0x4E, 0x41, 3, 12, 6, 0 });
                return 0;
            }
            if (args.Length == 2 && args[0] == "seed")
            {
                string dir = Path.GetFullPath(args[1]);
                Directory.CreateDirectory(dir);
                // Older firmware on every chip, so every tool is out of date.
                File.WriteAllText(Path.Combine(dir, "ASM1042A.state"), "131025_10_11_20");
                File.WriteAllText(Path.Combine(dir, "ASM1074.state"), "140101030000");
                File.WriteAllText(Path.Combine(dir, "ConexantAudio.state"), "14-0D-33");
                File.WriteAllText(Path.Combine(dir, "SynapticsDisplayPort.state"), "3.10.002");
                WriteThunderbolt(Path.Combine(dir, "tbt-host-0.bin"), 0x20, 201, 0x15EB);
                WriteThunderbolt(Path.Combine(dir, "tbt-device-0.bin"), 0x18, 313, 0x8190);

                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    key.SetValue("SystemManufacturer", "Contoso");
                }
                Console.WriteLine("Stand-in dock seeded in " + dir);
                return 0;
            }
            if (args.Length == 5 && args[0] == "tbt")
            {
                WriteThunderbolt(args[1], byte.Parse(args[2], NumberStyles.HexNumber), ushort.Parse(args[3]),
                    ushort.Parse(args[4], NumberStyles.HexNumber));
                return 0;
            }
            Console.WriteLine("usage: StandinDock.exe images <dir> | seed <dir> | tbt <file> <nvm hex> <pd> <device id hex>");
            return 1;
        }

        /// <summary>
        /// A Thunderbolt flash image; every offset past the pointer at 0x0 is relative to the
        /// digital section.
        /// </summary>
        static void WriteThunderbolt(string file, byte nvmVersion, ushort pdVersion, ushort deviceId)
        {
            const int digitalSection = 0x100, regionBlocks = 0x180, pdRegion = 0x1A0;
            var image = new byte[digitalSection + 0x200];
            Put(image, 0x0, digitalSection, 3);
            image[digitalSection + 0x0A] = nvmVersion;
            Put(image, digitalSection + 0xC3, regionBlocks, 3);
            image[digitalSection + 0xC6] = 2;
            // The second 8-byte region block: the PD version word before policy key 49 05 A0 00.
            Put(image, digitalSection + regionBlocks + 8, pdVersion, 2);
            Put(image, digitalSection + regionBlocks + 10, 0x00A00549, 4);
            Put(image, digitalSection + 0x10E, pdRegion, 4);
            Put(image, digitalSection + pdRegion + 0x12, deviceId, 2);
            File.WriteAllBytes(file, image);
        }

        static void Put(byte[] image, int at, uint value, int size)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, image, at, size);
        }
    }
}
