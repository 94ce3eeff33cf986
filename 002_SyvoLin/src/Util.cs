/*
 * Collects helpers used across the installer: console allocation through native calls, recursive
 * directory removal, comparison of five-part version numbers, extraction of embedded resources to
 * files, a single-value WMI query, and running an external program with optional output capture
 * and timeout. Several helpers catch their own exceptions and report through Log, returning an
 * empty or false result instead of throwing. ExtractEmbeddedResource instead logs and rethrows, so
 * its caller can skip one file and go on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SyvoLin
{
    public class Util
    {
        /// <summary>
        /// Native calls that give the process a console and release it again; Program ignores their
        /// results.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int AllocConsole();
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int FreeConsole();

        public static bool GetOSArchitecture(out string osArchitecture)
        {
            osArchitecture = string.Empty;
            return false;
        }

        /// <summary>
        /// Removes a directory tree depth first, swallowing every error along the way.
        /// </summary>
        public static void DelTree(string path)
        {
            try
            {
                // Made absolute first, because the current directory changes below.
                path = Path.GetFullPath(path);
                // A missing directory is logged as an error and nothing else happens.
                if (!Directory.Exists(path))
                {
                    Log.Write("The directory \"{0}\" was not found.", "Util.DelTree", LogLevel.Error, path);
                    return;
                }

                string[] files = Directory.GetFiles(path);
                string[] dirs = Directory.GetDirectories(path);

                // Files go first and subdirectories next, because Directory.Delete without
                // recursion removes only an empty directory; anything that fails to delete is
                // skipped.
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                }

                foreach (string dir in dirs)
                {
                    try
                    {
                        DelTree(dir);
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                }

                // Moving the current directory to the parent keeps the process from holding the
                // directory it is about to remove; if anything inside survived, the delete throws
                // and is ignored, leaving a partial tree.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(path));
                Directory.Delete(path);
            }
            catch (Exception)
            {
                // Ignore
            }
        }
        /// <summary>
        /// Both arrays must hold at least five elements even when maxParts is smaller, since all
        /// five are read.
        /// </summary>
        public static int CompareFivePartVersion(int[] partsX, int[] partsY, int maxParts)
        {
            return CompareFivePartVersion(partsX[0], partsX[1], partsX[2], partsX[3], partsX[4],
                                          partsY[0], partsY[1], partsY[2], partsY[3], partsY[4],
                                          maxParts);
        }
        /// <summary>
        /// Compares part by part from the first, returning 1, -1 or 0; maxParts 1 to 4 stops after
        /// that many equal parts, and any other value, including 0 or 5, compares all five. For
        /// example (1,2,3,9,0) against (1,2,4,0,0) gives -1 at the third part, but with maxParts 2
        /// they compare equal.
        /// </summary>
        public static int CompareFivePartVersion(int p1x, int p2x, int p3x, int p4x, int p5x,
                                                 int p1y, int p2y, int p3y, int p4y, int p5y,
                                                 int maxParts)
        {
            if (p1x > p1y)
            {
                return 1;
            }
            if (p1x < p1y)
            {
                return -1;
            }
            if (maxParts == 1)
            {
                return 0;
            }

            if (p2x > p2y)
            {
                return 1;
            }
            if (p2x < p2y)
            {
                return -1;
            }
            if (maxParts == 2)
            {
                return 0;
            }

            if (p3x > p3y)
            {
                return 1;
            }
            if (p3x < p3y)
            {
                return -1;
            }
            if (maxParts == 3)
            {
                return 0;
            }

            if (p4x > p4y)
            {
                return 1;
            }
            if (p4x < p4y)
            {
                return -1;
            }
            if (maxParts == 4)
            {
                return 0;
            }

            if (p5x > p5y)
            {
                return 1;
            }
            if (p5x < p5y)
            {
                return -1;
            }

            return 0;
        }
        public static string[] GetEmbeddedResourceNamesWithPrefix(string prefix, bool recursive)
        {
            List<string> retList = new List<string>();
            string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (string resourceName in resourceNames)
            {
                // The flag only changes case handling: this check ignores case, and with recursive
                // false the prefix must also match with exact case under the current culture, so
                // prefix "A.b" keeps "a.B.x" only when recursive is true.
                if (resourceName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (recursive)
                    {
                        retList.Add(resourceName);
                    }
                    else
                    {
                        if (resourceName.StartsWith(prefix))
                        {
                            retList.Add(resourceName);
                        }
                    }
                }
            }
            return retList.ToArray();
        }
	    public static string[] ExtractEmbeddedResourcesWithPrefix(string prefix, string path)
	    {
		    // Uses the exact-case prefix match.
		    return ExtractEmbeddedResourcesWithPrefix(prefix, path, false);
	    }
        public static string[] ExtractEmbeddedResourcesWithPrefix(string prefix, string path, bool recursive)
        {
            string[] resources = GetEmbeddedResourceNamesWithPrefix(prefix, recursive);
            List<string> retList = new List<string>();
            foreach (string resource in resources)
            {
                try
                {
                    // The prefix plus one separator character is cut off, so prefix "P" and
                    // resource "P.sub.f.bin" give the file "sub.f.bin" directly in path; a name
                    // equal to the prefix makes Substring throw, which is logged and the resource
                    // skipped.
                    string filePath = Path.Combine(path,
                        resource.Substring(prefix.Length + 1, resource.Length - prefix.Length - 1));
                    ExtractEmbeddedResource(resource, filePath);
                    // Only paths that were written are returned, so the result can be shorter than
                    // the resource list.
                    retList.Add(filePath);
                }
                catch (Exception excp)
                {
                    Log.WriteException(excp, "Util.ExtractEmbeddedResourcesWithPrefix");
                }
            }
            return retList.ToArray();
        }
        public static void ExtractEmbeddedResource(string resourceName, string filePath)
        {
            FileStream outputStream = null;
            Stream inputStream = null;
            try
            {
                // The target file is replaced and created before the resource is opened; a missing
                // resource gives a null stream that throws on the first Read, leaving an empty
                // file behind.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                outputStream = new FileStream(filePath, FileMode.Create);
                inputStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                byte[] buffer = new byte[4096];
                int i;
                // Copies in 4096-byte blocks until Read returns 0.
                while ((i = inputStream.Read(buffer, 0, 4096)) > 0)
                {
                    outputStream.Write(buffer, 0, i);
                }
            }
            catch (Exception excp)
            {
                // Logged, printed and rethrown, so a caller such as
                // ExtractEmbeddedResourcesWithPrefix sees the failure.
                Log.WriteException(excp, "Util.ExtractEmbeddedResource");
                System.Console.WriteLine(excp.Message);
                throw excp;
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Close();
                }
                if (inputStream != null)
                {
                    inputStream.Close();
                }
            }
        }
        public static string QueryWMISingleValue(string scope, string query)
        {
            try
            {
                DateTime start = System.DateTime.Now;
                string retVal = string.Empty;

                // Only the first result object is read, because the loop returns from its body;
                // the answer is that object's first non-null property value, trimmed. No results
                // or any error give an empty string, and only errors outside the loop body are
                // logged.
                using (ManagementObjectSearcher mgmtObjectSearch = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection results = mgmtObjectSearch.Get())
                foreach (ManagementObject mgmtObj in results)
                {
                    try
                    {
                        foreach (var property in mgmtObj.Properties)
                        {
                            if (property.Value != null)
                            {
                                retVal = property.Value.ToString().Trim();
    	                       	break;
                            }
                        }
                        mgmtObj.Dispose();
                        mgmtObjectSearch.Dispose();
                    
                        // Elapsed time is logged at Verbose, so it appears only when the log
                        // threshold is Verbose.
                        Log.Write("Duration: {0}s Scope: {1} Query: {2}", "Util.QueryWMI", 
                            LogLevel.Verbose, System.DateTime.Now.Subtract(start).TotalSeconds, scope, query);
                        return retVal;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
            catch(Exception excp)
            {
                Log.Write("Msg:{0}, Scope:{1} Qry:{2}, Stack:{3}", "Util.QueryWMISingleValue", LogLevel.Error, excp.Message.Trim(), scope, query, excp.StackTrace);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns false on a timeout or when the process fails to start. When output is
        /// redirected, no timeout is applied and the read blocks until the process closes its
        /// output, then waits for the process to exit.
        /// </summary>
        public static bool ExecuteProcess(string filePath, string arguments, System.IO.TextWriter textWriter, 
                                          bool unHideWindow, int timeout, out int exitCode)
        {
            exitCode = 0;
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
            
            psi.FileName = filePath;
            psi.Arguments = arguments;

            // Redirecting output needs UseShellExecute false, so capture and shell execution are
            // both chosen from whether textWriter is given.
            if (textWriter != null)
            {
                psi.UseShellExecute = false;
            }
            else
            {
                psi.UseShellExecute = true;
            }
            // Windows are hidden unless unHideWindow is true.
            if (!unHideWindow)
            {
                psi.CreateNoWindow = true;
                psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            }
            if (textWriter != null)
            {
                psi.RedirectStandardOutput = true;
            }
            else
            {
                psi.RedirectStandardOutput = false;
            }

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = psi;
           
            try
            {
                process.Start();
                string s = string.Empty;
                
                if (psi.RedirectStandardOutput)
                {
                    // The first ReadLine runs before EndOfStream is checked; a null line, as from
                    // an empty stream, is skipped.
                    do
                    {
                        s = process.StandardOutput.ReadLine();
                        if (s != null)
                        {
        	                textWriter.WriteLine(s);
                        }
                    } while (!process.StandardOutput.EndOfStream);
                    process.WaitForExit();
                }
                else if (!process.WaitForExit(timeout))
	            {
		            Log.Write("{0} timed out after {1} milliseconds.", "Util.ExecuteProcess",
                        LogLevel.Error, System.IO.Path.GetFileName(psi.FileName), timeout);
		            return false;
	            }
	            // A true return only means the program ran and exited; callers must check
	            // exitCode, which stays 0 on every false return.
	            exitCode = process.ExitCode;
            }
            catch(Exception exc)
            {
                Log.Write("Msg:{0}, Stack:{1}", "Util.ExecuteProcess", LogLevel.Error, exc.Message.Trim(), exc.StackTrace);
                return false;
            }
            finally
            {
                // Runs on every path, including the timeout and exception returns.
                process.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Captures output with a hidden window.
        /// </summary>
        public static bool ExecuteProcess(string filePath, string arguments, System.IO.TextWriter textWriter,
                                          int timeout, out int exitCode)
        {
            return ExecuteProcess(filePath, arguments, textWriter, false, timeout, out exitCode);
        }
        /// <summary>
        /// No capture, so the timeout applies; the window shows only when unHideWindow is true.
        /// </summary>
        public static bool ExecuteProcess(string filePath, string arguments, bool unHideWindow,
                                          int timeout, out int exitCode)
        {
            return ExecuteProcess(filePath, arguments, null, unHideWindow, timeout, out exitCode);
        }
        /// <summary>
        /// No capture and a hidden window.
        /// </summary>
        public static bool ExecuteProcess(string filePath, string arguments,
                                          int timeout, out int exitCode)
        {
            return ExecuteProcess(filePath, arguments, null, false, timeout, out exitCode);
        }
   }
}
