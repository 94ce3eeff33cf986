/*
 * Defines the table of supported commands and looks commands up in it. Each CommandLineOption
 * pairs a short and a long switch with the parameters it accepts and a handler delegate that calls
 * into a CommandLineHandlers instance. Each CommandLineOptions builds its own list and Parameter
 * objects in its constructor, so the IsSet and Argument values that CommandLineParser writes
 * belong to that one instance. Lookups compare with string ==, which is exact and case-sensitive.
 */
using System;
using System.Collections.Generic;

namespace FwUpdaterCore
{
    /// <summary>
    /// Describes one switch allowed after a command; IsSet and Argument start as false and empty
    /// and are filled only by parsing, and IsArgRequired makes the parser take the following token
    /// as the value.
    /// </summary>
    public class Parameter
    {
        public string Param { get; set; } = "";
        public string Argument { get; set; } = "";
        public bool IsSet { get; set; } 
        public bool IsArgRequired { get; set; } 

        public Parameter() { }
    }

    /// <summary>
    /// Sorts by shortCommand and then by longCommand, using culture-aware string comparison;
    /// anything that is not a CommandLineOption, null included, gives -1. For example, "-d" against
    /// "-h" is decided by the short switch alone.
    /// </summary>
    public class CommandLineOption : IComparable
    {
        public string shortCommand { get; set; } = "";
        public string longCommand { get; set; } = "";
        public string description { get; set; } = "";
        /// <summary>
        /// Has no default value; each of the four built-in options sets it, the help option to an
        /// empty list, because the parser and PrintHelp iterate it.
        /// </summary>
        public List<Parameter> parameters { get; set; }
        /// <summary>
        /// CommandLineRunner.Run invokes this with the runner itself, after Parse has marked the
        /// parameters that were given.
        /// </summary>
        public Action<CommandLineHandlers> Handler { get; set; }

        public int CompareTo(object o)
        {
            CommandLineOption other = o as CommandLineOption;
            if (other == null)
                return -1;

            int result = this.shortCommand.CompareTo(other.shortCommand);
            if (result != 0)
                return result;

            return this.longCommand.CompareTo(other.longCommand);
        }
    }

    public class CommandLineOptions
    {
        public List<CommandLineOption> Options { get; set; }

        public CommandLineOptions()
        {
            // Each handler is given the runner that parsed the command line, with its parsed option.
            Options = new List<CommandLineOption>
            {
                new CommandLineOption ()
                {
                    shortCommand = "-d",
                    longCommand = "--display",
                    description = "Display Controllers",
                    parameters = new List<Parameter>
                    {
                        new Parameter{ Param = "--silencemode" },


                    },
                    Handler = delegate(CommandLineHandlers runner)
                    {
                         runner.PrintControllers();
                    }
                },

                new CommandLineOption ()
                {
                    shortCommand = "-m",
                    longCommand = "--modelid",
                    description = "Get Controller Model id",
                    parameters = new List<Parameter>
                    {
                        new Parameter{ Param = "--silencemode" },
                    },
                    Handler = delegate(CommandLineHandlers runner)
                    {
                        runner.PrintModelID();
                    }
                },

                new CommandLineOption ()
                {
                    shortCommand = "-u",
                    longCommand = "--update",
                    description = "Update Controller Thunderbolt Firmware",
                    parameters = new List<Parameter>
                    {
                        new Parameter{ Param = "--reboot" },
                        new Parameter{ Param = "--file", IsArgRequired = true },
                        new Parameter{ Param = "--silencemode" },
                    },
                    Handler = delegate(CommandLineHandlers runner)
                    {
                        runner.UpdaterFw();
                    }
                },

                new CommandLineOption ()
                {
                    shortCommand = "-h",
                    longCommand = "--help",
                    description = "Display Help",
                    parameters = new List<Parameter>(),
                    Handler = delegate(CommandLineHandlers runner)
                    {
                        runner.PrintHelp();
                    }
                },
            };

        }

        /// <summary>
        /// Tries the short switches first and then the long ones, and returns the first match in
        /// list order. For example, "--update" matches no short switch, so the second search finds
        /// the update entry. Null, empty or unknown input gives null, which the parser reports as
        /// an unrecognised command.
        /// </summary>
        public CommandLineOption GetCommandOption(string command)
        {
            if (string.IsNullOrEmpty(command))
                return null;

            var option = Options.Find((item) => { return item.shortCommand == command; });
            if (option != null)
                return option;

            return  Options.Find((item) => { return item.longCommand == command; });
        }

        /// <summary>
        /// Appends without checking for duplicates, so an added option whose switch is already in
        /// the list is never found by the lookups, because Find returns the earlier entry.
        /// </summary>
        public void AddCommand(CommandLineOption option)
        {
            Options.Add(option);
        }
        
        /// <summary>
        /// Uses the same short-then-long order as GetCommandOption and returns the list position:
        /// "-u" gives 2, "--help" gives 3, and no match gives -1.
        /// </summary>
        public int GetCommandOptionIndex(string command)
        {
            if (string.IsNullOrEmpty(command))
                return -1;

            int index = Options.FindIndex((item) => { return item.shortCommand == command; });

            if(index != -1)
                return index;

            return Options.FindIndex((item) => { return item.longCommand == command; });
        }
    }
}
