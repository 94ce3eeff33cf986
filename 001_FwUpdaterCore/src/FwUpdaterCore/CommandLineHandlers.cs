using System;

namespace FwUpdaterCore
{
    public class CommandLineHandlers
    {
        public CommandLineType m_commandLineType;
        protected CommandLineOption m_commandOption;

        public CommandLineHandlers()
        {

        }

        public void UpdaterFw()
        {
        }
        
        public void PrintControllers()
        {
            try
            {
                // m_commandLineType is never assigned in the shown code, so it keeps its default
                // value of Controller.
                if (this.m_commandLineType == CommandLineType.Controller)
                {
                    // Exceptions from enumerating controllers or reading their versions are
                    // swallowed by the empty catch.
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
            catch (Exception)
            {
            }
        }

        public void PrintModelID()
        {
            if (this.m_commandLineType == CommandLineType.Controller)
            {
                foreach (var controller in FwUpdateCoreAPI.GetHostControllers())
                {
                }
            }
            else if (this.m_commandLineType == CommandLineType.Device)
            {
                foreach (var controller in FwUpdateCoreAPI.GetDeviceControllers())
                {
                }
            }
        }

        public void PrintHelp()
        {
        }

    }
}
