// Stand-in for the chip vendors' flash tools, not part of the product. This one program is
// embedded under each tool file name that SyvoLin's Tools classes run, and acts by the name it
// runs under on the chip's state file in STANDIN_DIR. A chip whose state file is missing is not
// connected.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ChipTool
{
    class Program
    {
        static string StatePath(string chip)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("STANDIN_DIR") ?? "", chip + ".state");
        }

        static string ReadState(string chip)
        {
            return File.Exists(StatePath(chip)) ? File.ReadAllText(StatePath(chip)).Trim() : null;
        }

        static int Flash(string chip, string version)
        {
            if (ReadState(chip) == null)
                return -4;
            File.WriteAllText(StatePath(chip), version);
            Console.WriteLine(chip + " flashed: " + version);
            return 0;
        }

        static string ArgAfter(string[] args, string flag)
        {
            int i = Array.IndexOf(args, flag);
            return (i > -1 && i + 1 < args.Length) ? args[i + 1] : null;
        }

        static int Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            string toolDir = Path.GetDirectoryName(self);
            switch (Path.GetFileName(self))
            {
                case "ASM104_MPTool.exe":
                    string asm1042a = ReadState("ASM1042A");
                    if (asm1042a == null)
                        return -4;
                    Console.WriteLine("Version-->" + asm1042a);
                    return 0;
                case "HP_104xFWUpg1525_131025101126V3.exe":
                    return Flash("ASM1042A", "131025_10_11_26");
                case "HP_107xFWWriter2415_Config140415030000V10.exe":
                    string asm1074 = ReadState("ASM1074");
                    if (asm1074 == null)
                        return -4;
                    if (args.Contains("/O"))
                    {
                        File.WriteAllText(Path.Combine(toolDir, "ASM107xVersion.txt"), "0:" + asm1074);
                        return 0;
                    }
                    string config = Path.Combine(toolDir, ArgAfter(args, "/U") ?? "");
                    if (!File.Exists(config))
                        return -5;
                    byte[] configImage = File.ReadAllBytes(config);
                    if (configImage.Length < 10 || configImage[0] != 0x41 || configImage[3] != 0x54)
                        return -2;
                    return Flash("ASM1074", BitConverter.ToString(configImage, 4, 6).Replace("-", ""));
                case "FWUpdate006.exe":
                    string tag = ReadState("ConexantAudio");
                    if (tag == null)
                        return 1;
                    if (args.Contains("-check_version"))
                    {
                        File.WriteAllText(Path.Combine(toolDir, "FWUpdate006.log"), "CURRENT_VERSION = " + tag + Environment.NewLine);
                        return 0;
                    }
                    return Flash("ConexantAudio", "14-0D-38");
                case "VmmDPTool v.8.1.2.0.exe":
                    File.WriteAllText("update.log", "Ver" + (ReadState("SynapticsDisplayPort") ?? "0.00.000") + Environment.NewLine);
                    return 0;
                case "VmmUpdater v.8.1.2.0.exe":
                    string eeprom = ArgAfter(args, "-u");
                    if (eeprom == null || !File.Exists(eeprom))
                        return 1;
                    byte[] eepromImage = File.ReadAllBytes(eeprom);
                    if (eepromImage.Length < 8 || eepromImage[0] != 0x53 || eepromImage[3] != 0x41)
                        return 1;
                    return Flash("SynapticsDisplayPort", string.Format("{0}.{1:00}.{2:000}",
                        eepromImage[4], eepromImage[5], BitConverter.ToUInt16(eepromImage, 6)));
            }
            Console.WriteLine("Stand-in chip tool: unknown tool name " + Path.GetFileName(self));
            return 1;
        }
    }
}
