/*
 * Appends each message as a line to updater.log in the current working directory, opening and
 * closing the file on every call. LogFileAndConsoleOutput also prints it to the console first.
 */
using System.IO;

namespace ThunderboltDeviceUpdaterCmd
{
    class DeviceCmdlineUtilities
    {
        public static void LogFile(string msg)
        {
            using (StreamWriter sw = new StreamWriter("updater.log", true))
            {
                sw.WriteLine(msg);
            }
        }

        public static void LogFileAndConsoleOutput(string msg)
        {
            System.Console.WriteLine(msg);
            using (StreamWriter sw = new StreamWriter("updater.log", true))
            {
                sw.WriteLine(msg);
            }
        }

    }
}
