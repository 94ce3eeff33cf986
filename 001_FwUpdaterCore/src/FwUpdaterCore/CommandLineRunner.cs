/*
 * The enum names the two controller kinds. The runner builds a parser from the arguments and
 * stores the parsed option in the inherited field, then calls that option's handler with itself.
 * Any exception from parsing or from the handler is reduced to a printed message.
 */
using System;

namespace FwUpdaterCore
{
    public enum CommandLineType
    {
        Controller,
        Device
    }

    public class CommandLineRunner : CommandLineHandlers
    {
        private CommandLineParser CommandLineParser { get; set; }

        public CommandLineRunner()
        {

        }

        public void Run(string[] args)
        {
            try
            {
                this.CommandLineParser = new CommandLineParser(args);

                m_commandOption = this.CommandLineParser.Parse();

                if (m_commandOption != null)
                {
                    m_commandOption.Handler(this);
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
