/*
 * Keeps one process-wide logger that appends timestamped, level-tagged lines to a single file and
 * can echo them to the console. Static methods forward to a private singleton, whose lock guards
 * the open flag, the console switch and each file append. Open must run first: it sets the path
 * and threshold, deletes any old file and sets the open flag, and until then every write is
 * dropped. Each line opens the file in append mode, writes and closes it again, so nothing stays
 * buffered between calls.
 */
using System;
using System.IO;
using System.Threading;

namespace SyvoLin
{
    public sealed class Log
    {
        /// <summary>
        /// Built once when the type is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly Log instance = new Log();
        private LogLevel logLevel = LogLevel.Informative;
        private bool open = false;
        private string filePath = String.Empty;
        private bool writeToConsole = false;
        private int pid;

        private Log()
        {
            // Process id, read once here.
            pid = System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        #region Public Methods
        static public Log Instance
        {
            get { return instance; }
        }
        static public void Open(string filePath, LogLevel level)
        {
            instance.Instance_Open(filePath, level);
        }
        /// <summary>
        /// Lines look like "MM-dd-yyyy HH:mm:ss.fff C message [context]", where C is the level's
        /// one-letter tag; the bracketed part is left off only when context equals String.Empty, so
        /// a null context still gets brackets.
        /// </summary>
        static public void Write(string message, string context, LogLevel level)
        {
            // A message passes when the threshold is numerically at least its level: with
            // Informative (4), a Warning (3) is written and a Verbose (5) is not.
            if (instance.logLevel >= level)
            {
                DateTime cTime = System.DateTime.Now;
                if (context == String.Empty)
                {
                    instance.Instance_WriteLine(String.Format("{0}.{1} {2} {3}",
                        cTime.ToString("MM-dd-yyyy HH:mm:ss"), cTime.Millisecond.ToString("000"),
                        level.ToChar(), message), level);
                }
                else
                {
                    instance.Instance_WriteLine(String.Format("{0}.{1} {2} {3} [{4}]",
                        cTime.ToString("MM-dd-yyyy HH:mm:ss"), cTime.Millisecond.ToString("000"),
                        level.ToChar(), message, context), level);
                }
            }
        }
        static public void Write(string message, string context, LogLevel level, params object[] msgParams)
        {
            // With no parameters the message is passed through unformatted, so braces in it, for
            // example from an exception text, are written literally instead of making
            // String.Format throw.
            if (msgParams.Length == 0)
            {
                Write(message, context, level);
            }
            else
            {
                Write(String.Format(message, msgParams), context, level);
            }
        }
        static public void WriteException(Exception exc, string context)
        {
            // Message and stack trace go on one line, at Error unless the overload below is given
            // another level.
            Write(String.Format("Msg:\"{0}\" Stack:{1}", exc.Message, exc.StackTrace), context, LogLevel.Error);
        }
        static public void WriteException(Exception exc, string context, LogLevel level)
        {
            Write(String.Format("Msg:\"{0}\" Stack:{1}", exc.Message, exc.StackTrace), context, level);
        }
        /// <summary>
        /// Only writes a closing line at Required (0), which passes every threshold of zero or
        /// higher.
        /// </summary>
        static public void Close()
        {
            Write("Log file closed", "Log.Close", LogLevel.Required);
        }
        static public bool WriteToConsole
        {
            get
            {
                return instance.Instance_WriteToConsole;
            }
            set
            {
                instance.Instance_WriteToConsole = value;
            }
        }
        #endregion

        #region Private Methods

        private void Instance_Open(string fileName, LogLevel level)
        {
            filePath = fileName;
            logLevel = level;

            // Deleting the old file makes each run's log start empty; a failing delete throws out
            // of Open to the caller.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            // Only the open flag is set under the lock; the writers check it under the same lock.
            Monitor.Enter(this);
            try
            {
                open = true;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Same steps as Instance_WriteLine below; the only difference is that the console echo
        /// adds no newline.
        /// </summary>
        private void Instance_WriteText(string text)
        {
            Monitor.Enter(this);
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                if (!open)
                {
                    return;
                }

                if (filePath.Equals(String.Empty))
                {
                    throw new InvalidOperationException("Open must be called to set filename.");
                }

                // FileShare.Read lets other programs read the log while the line is appended.
                fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                sw = new StreamWriter(fs);
                sw.WriteLine(text);
                if (writeToConsole)
                {
                    System.Console.Write(text);
                }
            }
            catch
            {
                // Any I/O error drops this line without reporting; the finally still closes the
                // streams and releases the lock.
                return;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Holds the lock for the whole append, so concurrent writers in this process do not
        /// interleave lines in the file.
        /// </summary>
        private void Instance_WriteLine(string line, LogLevel logLevel)
        {
            Monitor.Enter(this);
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // Until Open has run every line is dropped; this return still passes through the
                // finally, which releases the lock.
                if (!open)
                {
                    return;
                }

                if (filePath.Equals(String.Empty))
                {
                    // This exception is caught by the catch below, so an empty path drops the line
                    // like any other write error.
                    throw new InvalidOperationException("Open must be called to set filename.");
                }

                fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                sw = new StreamWriter(fs);
                sw.WriteLine(line);
                if (writeToConsole)
                {
                    System.Console.WriteLine(line);
                }
            }
            catch
            {
                return;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                Monitor.Exit(this);
            }
        }
        private bool Instance_WriteToConsole
        {
            get
            {
                return writeToConsole;
            }
            set
            {
                // The setter takes the lock so the switch cannot change in the middle of a locked
                // write; the getter reads without it.
                Monitor.Enter(this);
                try
                {
                    writeToConsole = value;
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }
        #endregion
    }
}
