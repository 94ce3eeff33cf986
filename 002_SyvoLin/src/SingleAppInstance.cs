using System.Threading;

namespace SyvoLin
{
    static class SingleAppInstance
    {
        // Held for the life of the process.
        private static Mutex mutex;

        /// <summary>
        /// True when another instance holds the program's named mutex; otherwise this one takes it.
        /// </summary>
        public static bool IsRunning()
        {
            bool createdNew;
            mutex = new Mutex(true, "SyvoLin.SingleAppInstance", out createdNew);
            return !createdNew;
        }
    }
}
