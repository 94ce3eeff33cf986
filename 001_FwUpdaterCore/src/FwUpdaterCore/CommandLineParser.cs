using System;

namespace FwUpdaterCore
{
    /// <summary>
    /// Treats args[0] as the command and the rest as its parameters.
    /// </summary>
    public class CommandLineParser
    {
        // Holds the arguments (including the command argument)
        readonly int m_argLength;
        readonly string[] m_argArray;

        // This holds the given command and its arguments
        readonly string m_givenCommand;

        // Contains a list of all the options that are supported and their respective
        // arguments
        CommandLineOptions m_commandLineOptions { get; set; }

        public CommandLineParser(string[] args)
        {
            this.m_argLength = args.Length;
            this.m_argArray = args;

                // With no arguments m_givenCommand stays null, so Parse throws "No command is
                // given."
                if (this.m_argLength > 0)
                {
                this.m_givenCommand = this.m_argArray[0];
                }

            m_commandLineOptions = new CommandLineOptions();
        }

        public CommandLineOption Parse()
        {
            if (string.IsNullOrEmpty(m_givenCommand))
                throw new Exception("No command is given.");

            // Verify that the given command is supported.
            var commandOption = m_commandLineOptions.GetCommandOption(m_givenCommand);
            if(commandOption == null)
                throw new Exception("Command is not recognized.");

            // Validation happens before any parameter is marked as set, so an invalid command line
            // leaves the option's parameters unchanged.
            try { ValidateCommandArguments(commandOption); } catch(Exception e) { throw e; }

            // The Parameter objects belong to the shared option list, so IsSet and Argument are
            // written in place on them.
            foreach (var parameter in commandOption.parameters)
            {
                if (IsParamExist(parameter.Param))
                {
                    parameter.IsSet = true;

                    if (parameter.IsArgRequired)
                    {
                        parameter.Argument = GetParamArgument(parameter.Param);
                    }
                }
            }

            return commandOption;
        }

        private void ValidateCommandArguments(CommandLineOption commandOption)
        {
            int i = 1; // First parameter is the command
            string param = "";

            // Loop through arguments and their respective parameters
            for (; i < m_argLength; ++i)
            {
                param = m_argArray[i];

                // Verify that the parameter is supported by the command
                var commandParam = commandOption.parameters.Find((item) => { return item.Param == param; });

                if(commandParam == null)
                    throw new Exception("Paarmater is not recognized");

                // If param requires an argument, validate that it exist
                if(commandParam.IsArgRequired)
                {
                    // Skips the value that follows a parameter needing an argument, so that value
                    // is not itself checked as a parameter.
                    ++i;
                    if (i >= m_argLength)
                    {
                        throw new Exception("Paramater Argument is required but not given.");
                    }
                }
            }
        }

        private bool IsParamExist(string param)
        {
            for (int i = 1; i < this.m_argLength; ++i)
            {
                if (string.Equals(param, this.m_argArray[i], StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
        
        private string GetParamArgument(string param)
        {
            for (int i = 1, j = m_argLength; i < j; ++i)
            {
                if (string.Equals(param, this.m_argArray[i], StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the token after the first match; if the parameter is the last token,
                    // the loop keeps going and may end with "".
                    if (i + 1 < j) return this.m_argArray[i + 1];
                }

            }

            return "";
        }
    }
}
