/*
 * Holds the actions that the option handlers run, and prints their results to the console. The
 * derived runner stores the parsed option in m_commandOption before it calls a handler, and
 * UpdaterFw reads the --file setting from that option. m_commandLineType chooses whether the print
 * methods enumerate host controllers or device controllers.
 */
using System;

namespace FwUpdaterCore
{
    public class CommandLineHandlers
    {
        /// <summary>
        /// Its default value is Controller, because that is the first member of the enum, with the
        /// value 0.
        /// </summary>
        public CommandLineType m_commandLineType;
        protected CommandLineOption m_commandOption;

        public CommandLineHandlers()
        {

        }

        /// <summary>
        /// When --file was given, that one image is used for every host controller. Otherwise
        /// FwFile.FindFor picks an image for each controller, and a controller with no match is
        /// reported and skipped. An update failure is printed, and the loop goes on to the next
        /// controller. If m_commandOption is null, the code behaves as if no file was given.
        /// </summary>
        public void UpdaterFw()
        {
            var file = (m_commandOption == null) ? null : m_commandOption.parameters.Find((item) => { return item.Param == "--file" && item.IsSet; });
            foreach (var controller in FwUpdateCoreAPI.GetHostControllers())
            {
                var fwFile = (file != null) ? new FwFile(file.Argument) : FwFile.FindFor(controller);
                if (fwFile == null)
                {
                    Console.WriteLine(controller.Description + " - No firmware image in ./bin fits model id " + controller.ModelID);
                    continue;
                }

                try
                {
                    controller.UpdateFirmware(fwFile.FilePath);
                    Console.WriteLine(controller.Description + " - Updated with " + fwFile.FilePath);
                }
                catch (Exception e)
                {
                    Console.WriteLine(controller.Description + " - Update with " + fwFile.FilePath + " failed: " + e.Message);
                }
            }
        }
        
        public void PrintControllers()
        {
            try
            {
                // m_commandLineType is never assigned, so it keeps its default value of Controller.
                if (this.m_commandLineType == CommandLineType.Controller)
                {
                    // Exceptions from enumerating controllers or reading their versions are
                    // printed by the catch below.
                    foreach (var controller in FwUpdateCoreAPI.GetHostControllers())
                    {
                        Console.WriteLine("Thunderbolt Host Controller - Firmware Version: " + controller.Version);
                    }
                }
                else if (this.m_commandLineType == CommandLineType.Device)
                {
                    foreach (var controller in FwUpdateCoreAPI.GetHostControllers())
                    {
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// There is no try/catch here, so exceptions from enumerating controllers reach the caller;
        /// through Run, only their message is printed.
        /// </summary>
        public void PrintModelID()
        {
            if (this.m_commandLineType == CommandLineType.Controller)
            {
                foreach (var controller in FwUpdateCoreAPI.GetHostControllers())
                {
                    Console.WriteLine("Thunderbolt Host Controller - Model ID: " + controller.ModelID);
                }
            }
            else if (this.m_commandLineType == CommandLineType.Device)
            {
                foreach (var controller in FwUpdateCoreAPI.GetDeviceControllers())
                {
                    Console.WriteLine("Thunderbolt Device Controller - Model ID: " + controller.ModelID);
                }
            }
        }

        /// <summary>
        /// Builds a fresh CommandLineOptions, so it lists only the built-in table and ignores the
        /// parse state. The update entry, for example, prints "-u, --update", a tab and its
        /// description, then one indented line per parameter, including "--file &lt;argument&gt;".
        /// </summary>
        public void PrintHelp()
        {
            foreach (var option in new CommandLineOptions().Options)
            {
                Console.WriteLine(option.shortCommand + ", " + option.longCommand + "\t" + option.description);
                foreach (var parameter in option.parameters)
                {
                    Console.WriteLine("\t" + parameter.Param + (parameter.IsArgRequired ? " <argument>" : ""));
                }
            }
        }

    }
}
