/*
 * Represents a logging severity as a small integer wrapped in a class, where a lower number means
 * a more severe level, from Required (0) to Verbose (5), with Unassigned as -1. Each value maps to
 * a name and a one-letter tag used in log lines, and names can be parsed back regardless of case.
 * The static properties build a new object on every access, so the overloaded operators and Equals
 * compare the stored number rather than references. Log relies on the ordering operators to filter
 * messages against its threshold.
 */
using System;

namespace SyvoLin
{
    public class LogLevel
    {
        /// <summary>
        /// Numeric order is severity order; the comparison operators and Log's threshold check both
        /// depend on it.
        /// </summary>
        private const int LOG_LEVEL_UNASSIGNED    = -1;
        private const int LOG_LEVEL_REQUIRED      = 0;
        private const int LOG_LEVEL_FATAL         = 1;
        private const int LOG_LEVEL_ERROR         = 2;
        private const int LOG_LEVEL_WARNING       = 3;
        private const int LOG_LEVEL_INFORMATIVE   = 4;
        private const int LOG_LEVEL_VERBOSE       = 5;

        private const string LOG_LEVEL_STRING_UNASSIGNED    = "Unassigned";
        private const string LOG_LEVEL_STRING_REQUIRED      = "Required";
        private const string LOG_LEVEL_STRING_FATAL         = "Fatal";
        private const string LOG_LEVEL_STRING_ERROR         = "Error";
        private const string LOG_LEVEL_STRING_WARNING       = "Warning";
        private const string LOG_LEVEL_STRING_INFORMATIVE   = "Informative";
        private const string LOG_LEVEL_STRING_VERBOSE       = "Verbose";

        /// <summary>
        /// Unassigned shows as a blank in the one-letter tag column.
        /// </summary>
        private const char LOG_LEVEL_CHAR_UNASSIGNED    = ' ';
        private const char LOG_LEVEL_CHAR_REQUIRED      = 'R';
        private const char LOG_LEVEL_CHAR_FATAL         = 'F';
        private const char LOG_LEVEL_CHAR_ERROR         = 'E';
        private const char LOG_LEVEL_CHAR_WARNING       = 'W';
        private const char LOG_LEVEL_CHAR_INFORMATIVE   = 'I';
        private const char LOG_LEVEL_CHAR_VERBOSE       = 'V';

        /// <summary>
        /// The parameterless constructor yields Error, not Unassigned.
        /// </summary>
        int level = LOG_LEVEL_ERROR;

        public LogLevel()
        {
        }
        /// <summary>
        /// Any int is accepted without checking; a value outside -1 to 5 prints as "Unassigned" and
        /// as a blank tag.
        /// </summary>
        public LogLevel(int value)
        {
            level = value;
        }

        public override string ToString()
        {
            return LevelValueToString(level);
        }
        public char ToChar()
        {
            return LevelValueToChar(level);
        }
        /// <summary>
        /// Parsing ignores case, so "VERBOSE" gives 5; unrecognized text, and "Unassigned" itself,
        /// give -1.
        /// </summary>
        public static LogLevel FromString(string levelString)
        {
            return new LogLevel(LevelValueFromString(levelString));
        }
        /// <summary>
        /// Each access returns a fresh object, so two accesses are never the same reference;
        /// compare them with == or Equals.
        /// </summary>
        public static LogLevel Unassigned
        {
            get { return new LogLevel(LOG_LEVEL_UNASSIGNED); }
        }
        public static LogLevel Required
        {
            get { return new LogLevel(LOG_LEVEL_REQUIRED); }
        }
        public static LogLevel Fatal
        {
            get { return new LogLevel(LOG_LEVEL_FATAL); }
        }
        public static LogLevel Error
        {
            get { return new LogLevel(LOG_LEVEL_ERROR); }
        }
        public static LogLevel Warning
        {
            get { return new LogLevel(LOG_LEVEL_WARNING); }
        }
        public static LogLevel Informative
        {
            get { return new LogLevel(LOG_LEVEL_INFORMATIVE); }
        }
        public static LogLevel Verbose
        {
            get { return new LogLevel(LOG_LEVEL_VERBOSE); }
        }
        /// <summary>
        /// Both operands are dereferenced, so neither may be null; comparing a level with null
        /// throws instead of returning false.
        /// </summary>
        public static bool operator ==(LogLevel a, LogLevel b)
        {
            if (a.level == b.level)
            {
                return true;
            }
            return false;
        }
        public static bool operator !=(LogLevel a, LogLevel b)
        {
            if (a.level != b.level)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Greater means less severe: Verbose &gt; Error is true because 5 &gt; 2.
        /// </summary>
        public static bool operator >(LogLevel a, LogLevel b)
        {
            if (a.level > b.level)
            {
                return true;
            }
            return false;
        }
        public static bool operator >=(LogLevel a, LogLevel b)
        {
            if (a.level >= b.level)
            {
                return true;
            }
            return false;
        }
        public static bool operator <(LogLevel a, LogLevel b)
        {
            if (a.level < b.level)
            {
                return true;
            }
            return false;
        }
        public static bool operator <=(LogLevel a, LogLevel b)
        {
            if (a.level <= b.level)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the raw number, matching Equals, so equal levels hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return level;
        }
        /// <summary>
        /// obj is cast directly, so a null or non-LogLevel argument throws instead of returning
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (((LogLevel)obj).level == level)
            {
                return true;
            }
            return false;
        }
        private static int LevelValueFromString(string logLevelString)
        {
            // Compared ignoring case under the invariant culture; a null string throws on this
            // first comparison.
            if (logLevelString.Equals(LOG_LEVEL_STRING_REQUIRED, StringComparison.InvariantCultureIgnoreCase))
            {
                return LOG_LEVEL_REQUIRED;
            }
            else if (logLevelString.Equals(LOG_LEVEL_STRING_FATAL, StringComparison.InvariantCultureIgnoreCase))
            {
                return LOG_LEVEL_FATAL;
            }
            else if (logLevelString.Equals(LOG_LEVEL_STRING_ERROR, StringComparison.InvariantCultureIgnoreCase))
            {
                return LOG_LEVEL_ERROR;
            }
            else if (logLevelString.Equals(LOG_LEVEL_STRING_WARNING, StringComparison.InvariantCultureIgnoreCase))
            {
                return LOG_LEVEL_WARNING;
            }
            else if (logLevelString.Equals(LOG_LEVEL_STRING_INFORMATIVE, StringComparison.InvariantCultureIgnoreCase))
            {
                return LOG_LEVEL_INFORMATIVE;
            }
            else if (logLevelString.Equals(LOG_LEVEL_STRING_VERBOSE, StringComparison.InvariantCultureIgnoreCase))
            {
                return LOG_LEVEL_VERBOSE;
            }
            else if (logLevelString.Equals(LOG_LEVEL_STRING_UNASSIGNED, StringComparison.InvariantCultureIgnoreCase))
            {
            }
            // Reached both for "Unassigned" and for any unknown text.
            return LOG_LEVEL_UNASSIGNED;
        }
        private static string LevelValueToString(int logLevelValue)
        {
            switch (logLevelValue)
            {
                case LOG_LEVEL_REQUIRED:
                    return LOG_LEVEL_STRING_REQUIRED;
                case LOG_LEVEL_FATAL:
                    return LOG_LEVEL_STRING_FATAL;
                case LOG_LEVEL_ERROR:
                    return LOG_LEVEL_STRING_ERROR;
                case LOG_LEVEL_WARNING:
                    return LOG_LEVEL_STRING_WARNING;
                case LOG_LEVEL_INFORMATIVE:
                    return LOG_LEVEL_STRING_INFORMATIVE;
                case LOG_LEVEL_VERBOSE:
                    return LOG_LEVEL_STRING_VERBOSE;
                case LOG_LEVEL_UNASSIGNED:
                    return LOG_LEVEL_STRING_UNASSIGNED;
            }
            // A value with no case, such as 6, falls back to "Unassigned".
            return LOG_LEVEL_STRING_UNASSIGNED;
        }
        private static char LevelValueToChar(int logLevelValue)
        {
            switch (logLevelValue)
            {
                case LOG_LEVEL_REQUIRED:
                    return LOG_LEVEL_CHAR_REQUIRED;
                case LOG_LEVEL_FATAL:
                    return LOG_LEVEL_CHAR_FATAL;
                case LOG_LEVEL_ERROR:
                    return LOG_LEVEL_CHAR_ERROR;
                case LOG_LEVEL_WARNING:
                    return LOG_LEVEL_CHAR_WARNING;
                case LOG_LEVEL_INFORMATIVE:
                    return LOG_LEVEL_CHAR_INFORMATIVE;
                case LOG_LEVEL_VERBOSE:
                    return LOG_LEVEL_CHAR_VERBOSE;
                case LOG_LEVEL_UNASSIGNED:
                    return LOG_LEVEL_CHAR_UNASSIGNED;
            }
            return LOG_LEVEL_CHAR_UNASSIGNED;
        }
    }
}
