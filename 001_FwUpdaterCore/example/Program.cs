namespace FwUpdaterCore.Example
{
    /// <summary>
    /// Starts the typed-command front end for host controllers: -d, -m, -u, -h.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            new CommandLineRunner().Run(args);
        }
    }
}
