using System;
using FwUpdaterCore;
using System.Threading;
using System.Diagnostics;

namespace ThunderboltDeviceUpdaterCmd
{
    /// <summary>
    /// Command line runner for device update
    /// </summary>
    class DeviceCmdlineRunner : DeviceCmdlineThunderboltUpdater
    {
        /// <summary>
        /// Lazy singleton. GetCommand sets the mode flags below, and RunCommand only reads them, so
        /// GetCommand must run first.
        /// </summary>
        private static DeviceCmdlineRunner sm_instance = null;
        private bool m_isUpdate = false;
        private bool m_isSsidDisplay = false;
        private bool m_isDisplay = false;
        private string m_filename = "";
        private bool m_reboot = false;
        /// <summary>
        /// The same 15000 ms is both the pause before flashing and the reboot delay. The "15 sec"
        /// log text must match if this changes.
        /// </summary>
        readonly int SLEEP_TIME_MS = 15000;

        public DeviceCmdlineRunner()
        {
        }

        public static DeviceCmdlineRunner Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = new DeviceCmdlineRunner();
                }
                return sm_instance;
            }
        }

        /// <summary>
        /// Accepts 1 to 3 arguments; the first picks the mode. Display modes allow no extra
        /// arguments. Update accepts "-r"/"--reboot" or a file name second, and a file name third
        /// only after "-r"/"--reboot".
        /// </summary>
        public bool GetCommand(string[] args)
        {
            bool isSuccessful = false;
            if ((args.Length == 0) || (args.Length > 3))
            {
                isSuccessful = false;
            }
            else
            {
                string command = args[0];

                // display
                if ((command == "-d") || (command == "--display"))
                {
                    // expected params 1
                    if (args.Length == 1)
                    {
                        m_isDisplay = true;
                        isSuccessful = true;
                    }
                    else
                    {
                        isSuccessful = false;
                    }
                }
                // display ssid
                else if((command == "-s") || (command == "--ssd"))
                {
                    // expected params 1
                    if (args.Length == 1)
                    {
                        m_isSsidDisplay = true;
                        isSuccessful = true;
                    }
                    else
                    {
                        isSuccessful = false;
                    }
                }
                //update
                else if ( command == "-u" || command == "--update")
                {
                    // The flag is set before the extra arguments are checked. A rejected line
                    // still returns false, so RunCommand is not reached.
                    m_isUpdate = true;
                    isSuccessful = true;

                    if (args.Length == 2)
                    {
                        if (args[1] == "-r" || args[1] == "--reboot")
                        {
                            m_reboot = true;
                        }
                        else
                        {
                            m_filename = args[1];
                        }
                    }


                    // With three arguments a given file always comes with a reboot request.
                    if (args.Length == 3)
                    {
                        if (args[1] == "-r" || args[1] == "--reboot")
                        {
                            m_reboot = true;
                            m_filename = args[2];
                        }
                        else
                        {
                            isSuccessful = false;
                        }
                    }
                }
                //error
                else
                {
                    isSuccessful = false;
                }
            }

            // Every rejected command line prints usage here, to the console only.
            if (!isSuccessful)
            {
                PrintHelp();
            }

            return isSuccessful;
        }

        public int RunCommand()
        {
            int retVal = 0;

            // Only one mode runs. GetCommand sets at most one of these flags.
            if (m_isDisplay)
            {
                retVal = Display();
            }
            else if(m_isSsidDisplay)
            {
                retVal = DisplaySsids();
            }
            else if (m_isUpdate)
            {
                retVal = Update();
            }

            // The reboot is scheduled only when the update path returned 0. m_reboot is never set
            // for display modes.
            if ((m_reboot) && (retVal == 0))
            {
                DeviceCmdlineUtilities.LogFileAndConsoleOutput("Windows will reboot in 15 sec");
                SystemShutdown.Init(SLEEP_TIME_MS);
            }

            return retVal;
        }

        /// <summary>
        /// Calls Load and Display over DeviceCmdlineRunner
        /// </summary>
        public int Display()
        {
            DeviceCmdlineUtilities.LogFileAndConsoleOutput("Date and Time : " + System.DateTime.Now.ToString());
            DeviceCmdlineUtilities.LogFile(">" + Process.GetCurrentProcess().ProcessName + " --display");

            //Load
            LoadControllers();

            //Display
            DisplayControllersList();

            // m_errorCode is whatever the base-class calls left. It is logged and also becomes the
            // process exit code.
            DeviceCmdlineUtilities.LogFileAndConsoleOutput(Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        /// <summary>
        /// Calls Load and Display over DeviceCmdlineRunner
        /// </summary>
        public int DisplaySsids()
        {
            DeviceCmdlineUtilities.LogFileAndConsoleOutput("Date and Time : " + System.DateTime.Now.ToString());
            DeviceCmdlineUtilities.LogFile(">" + Process.GetCurrentProcess().ProcessName + " --display SSID");

            //Load
            LoadControllers();

            //Display
            DisplayControllerSsids();

            DeviceCmdlineUtilities.LogFileAndConsoleOutput(Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        public int Update()
        {
            DeviceCmdlineUtilities.LogFileAndConsoleOutput("Date and Time : " + System.DateTime.Now.ToString());
            DeviceCmdlineUtilities.LogFile(">" + Process.GetCurrentProcess().ProcessName + " --update");

            // An empty name keeps the base class's default firmware files.
            if (m_filename !="")
            {
                SetFwFileName(m_filename);
            }

            // Controllers must be loaded before UpdateFirmware. The fixed pause follows loading
            // and adds 15 s to every update.
            LoadControllers();
            // Sleep 15 seconds
            Thread.Sleep(SLEEP_TIME_MS);
            UpdateFirmware();

            DeviceCmdlineUtilities.LogFileAndConsoleOutput(Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        /// <summary>
        /// Prints help and Console.Write(...) lines
        /// </summary>
        public void PrintHelp()
        {
            Console.WriteLine("***** **** ***** Contoso Thunderbolt(TM) Update Utility Usage ***** ****** *****");
            Console.WriteLine("1 - Display all Thunderbolt controllers");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --display | usage: ThunderboltUpdater.exe -d");
            Console.WriteLine("2 - Update Thunderbolt controller with default files in /bin");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update | usage: ThunderboltUpdater.exe -u");
            Console.WriteLine("3 - Update Thunderbolt controller with given firmware file");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update filename | usage: ThunderboltUpdater.exe -u  filename");
            Console.WriteLine("3 - Update Thunderbolt controller and reboot after update");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update --reboot filename | usage: ThunderboltUpdater.exe -u -r  filename");
            Console.WriteLine("***** **** ***** ****** ***** ***** ***** **** ***** ***** ****** *****");
        }
    }
}
