/*
 * Entry point of an installer whose tools check and update device firmware, either through a
 * window or, with -s, from a console. It refuses to start when another instance runs, clears and
 * recreates a working directory beside the assembly, reads switches, and then either shows the
 * main form or checks and runs each tool itself. The result is a bit mask built with OR from the
 * error constants, so several failures are reported at once. Logging happens only when -l opens
 * the log, which can then be copied to a second path before the closing line is written.
 */
using System;
using System.IO;
using System.Reflection;

namespace SyvoLin
{
    class Program
    {
        /// <summary>
        /// Each constant is a distinct bit combined with |=; a user cancel (8) plus a failed log
        /// copy (1) exits with 9.
        /// </summary>
        private const int ERROR_SUCCESS         = 0;
        private const int ERROR_APP_FAILURE     = 0x00000001;
        private const int ERROR_DEVICE_NOT_READY = 0x00000002;
        private const int ERROR_UPDATE_FAILURE  = 0x00000004;
        private const int ERROR_USER_CANCELLED  = 0x00000008;

        [STAThread]
        static int Main(string[] args)
        {
	    int exitCode = ERROR_SUCCESS;
	    try
	    {
 	        // A second copy exits at once with 1, before touching the working directory or the
 	        // log.
 	        if (SingleAppInstance.IsRunning())
            	{
                    return ERROR_APP_FAILURE;
           	}
            	// The log always goes to this fixed path; an alternate path only receives a copy.
            	string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyvoLin.log");
            	string altLogPath = string.Empty;
            	string tempDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SyvoLin");
            	bool autoAdvance = false;
            	bool silentMode = false;

	        //Ensure temp directory does not exist at this point.
	        if (Directory.Exists(tempDirectory))
	        {
		    try
		    {
			// A leftover directory that cannot be removed ends the run with 1 before any switch is
			// read.
			Directory.Delete(tempDirectory, true);
		    }
		    catch
		    {
			return ERROR_APP_FAILURE;
		    }
	        }
	    
            	if (args.Length > 0)
            	{
                    // Switches are read in order and unknown ones are ignored; a repeated -l
                    // reopens the log, deleting its earlier lines, and a later -l:path replaces an
                    // earlier one.
                    foreach (string arg in args)
                    {
                    	// Prefix match, so "-log" also counts. "-l:path" keeps all the text
                    	// after the first colon, so a path such as C:\x keeps its drive letter.
                    	if (arg.StartsWith("-l", StringComparison.InvariantCultureIgnoreCase) ||
                        	arg.StartsWith("/l", StringComparison.InvariantCultureIgnoreCase))
                    	{
				if (arg.IndexOf(':') > -1)
				{
                            		altLogPath = arg.Substring(arg.IndexOf(':') + 1);
				}
                            	// Opened at Verbose whatever form the switch takes, so every
                            	// message is kept; without any -l the log stays closed and all
                            	// writes are dropped.
                            	Log.Open(logPath, LogLevel.Verbose);
                    	}
                    	else if (arg.Equals("-a", StringComparison.InvariantCultureIgnoreCase) ||
                        	arg.Equals("/a", StringComparison.InvariantCultureIgnoreCase))
                     	{
                        	autoAdvance = true;
                    	}
                    	else if (arg.Equals("-s", StringComparison.InvariantCultureIgnoreCase) ||
                        	arg.Equals("/s", StringComparison.InvariantCultureIgnoreCase))
                    	{
                        	silentMode = true;
                    	}
                    	else if (arg.Equals("-?", StringComparison.InvariantCultureIgnoreCase) ||
                        	arg.Equals("/?", StringComparison.InvariantCultureIgnoreCase) ||
                        	arg.StartsWith("-h", StringComparison.InvariantCultureIgnoreCase) ||
                        	arg.StartsWith("/h", StringComparison.InvariantCultureIgnoreCase))
                    	{
                        	// Help returns 0 at once, so switches after it are not read and no
                        	// working directory is created.
                        	PrintUsage();
				return ERROR_SUCCESS;
                    	} 
                    }
            	}
		try
		{
			//Create the temp directory.
			if (!Directory.Exists(tempDirectory))
			{
				Directory.CreateDirectory(tempDirectory);
			}

	                ToolsCollection tools = new ToolsCollection();

            		if (!silentMode)
            		{
                    		// Both calls come before the form is built, since Windows Forms needs
                    		// the text rendering default set before any window exists.
                    		System.Windows.Forms.Application.EnableVisualStyles();
                    		System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                    		FormMain frmMain = new FormMain(tools);
                    		frmMain.AutoAdvance = autoAdvance;
                    		// Blocks until the main form closes, after which its Cancelled flag is
                    		// read.
                    		System.Windows.Forms.Application.Run(frmMain);
                    		if (frmMain.Cancelled)
                    		{
                        		Log.Write("User cancelled installation.", "Program.Main", LogLevel.Informative);
                            		exitCode |= ERROR_USER_CANCELLED;
                    		}
				if (!altLogPath.Equals(string.Empty))
				{      	
                    			try
					{
                      		      		// An existing file at the alternate path is overwritten.
                      		      		File.Copy(logPath, altLogPath, true);
                      		      		// This line and the closing line are written after the
                      		      		// copy, so the copy lacks them.
                      		      		Log.Write("Alternate log file \"{0}\" was copied successfully.",
                      			                	"Program.Main", LogLevel.Informative, altLogPath);
					}
					catch (Exception ex)
					{
                			        Log.Write("Error copying \"{0}\" to \"{1}\". Message:{2}",
               				                	"Program.Main", LogLevel.Error, logPath, altLogPath, ex.Message);
                                    		exitCode |= ERROR_APP_FAILURE;
					}
				}
               			Log.Close();
            		}
            		else
            		{
                		try
                		{
                    			// Gives the process a console for silent mode; it is released in
                    			// the finally even if something throws.
                    			Util.AllocConsole();
                    			Log.WriteToConsole = true;
                    			Console.WriteLine("IXVEVO Elite Thunderbolt 3 Docking Station - Firmware Multi-installer");
                            		
                    			// All prerequisite checks run before any install, each guarded so
                    			// one tool's exception does not stop the others.
                    			foreach (ITool tool in tools)
                    			{
                        			try
                        			{
                            				Log.Write("Checking prerequisites for {0}", "Program.Main", LogLevel.Informative, tool.Name);
		                                	tool.CheckPrerequisites();
                        			}
                       		 		catch (Exception exc)
                        			{
                            				Log.WriteException(exc, "Program.Main[check prereqs]");
                        			}
                    			}
                    			foreach (ITool tool in tools)
                    			{
                        			try
                        			{
                            				// Only tools left OutOfDate or Unknown are installed;
                            				// a tool with any other status is skipped.
                            				if (tool.Status == FirmwareStatus.OutOfDate || tool.Status == FirmwareStatus.Unknown)
                            				{
                                				Log.Write("Installing firmware for {0}", "Program.Main", LogLevel.Informative, tool.Name);
		                                    		tool.Run();
                            				}
                        			}
                        			catch (Exception exc)
                        			{
                            				Log.WriteException(exc, "Program.Main[install fw]");
                        			}
                    			}
                    			foreach (ITool tool in tools)
                    			{
                        			// Statuses are folded in after all installs: OutOfDate,
                        			// Unknown or ToolFailed sets 4 and DeviceNotFound sets 2, so
                        			// one failed tool and one missing device give 6.
                        			if (tool.Status == FirmwareStatus.OutOfDate ||
                            				tool.Status == FirmwareStatus.Unknown ||
                            				tool.Status == FirmwareStatus.ToolFailed)
                        			{
                            				exitCode |= ERROR_UPDATE_FAILURE;
                        			}
                        			else if (tool.Status == FirmwareStatus.DeviceNotFound)
                        			{
                            				exitCode |= ERROR_DEVICE_NOT_READY;
                        			}
                    			}
				
					if (!altLogPath.Equals(string.Empty))
					{      	
                    				try
						{
                      		      			File.Copy(logPath, altLogPath, true);
                      		      			Log.Write("Alternate log file \"{0}\" was copied successfully.",
                      			                	"Program.Main", LogLevel.Informative, altLogPath);
						}
						catch (Exception ex)
						{
                			      		Log.Write("Error copying \"{0}\" to \"{1}\". Message:{2}",
               				                	"Program.Main", LogLevel.Error, logPath, altLogPath, ex.Message);
                                    			exitCode |= ERROR_APP_FAILURE;
						}
						
					}
                    			Log.Close();
                		}
                		catch (Exception exc)
                		{
                    			// An exception here is only logged; the exit code keeps the bits
                    			// already set.
                    			Log.WriteException(exc, "Program.Main");
                		}
                		finally
                		{
                    			Util.FreeConsole();
                		}
            		}
	
			//Remove temp directory.
			if (Directory.Exists(tempDirectory))
			{
				try
				{
					// A failure to remove the working directory at the end is ignored and leaves
					// the exit code unchanged.
					Directory.Delete(tempDirectory, true);
				}
				catch
				{
				}
	    		}
		}
		catch(Exception ex)
		{
                	// Failures creating the working directory or building the tools land here and
                	// set bit 1.
                	Log.Write("Exception - Message:{0}", "Program.Main", LogLevel.Error,  ex.Message);
                	exitCode |= ERROR_APP_FAILURE;
		}
		return exitCode;
            }
            catch(Exception)
            {
                // Catches anything outside the inner handlers, such as the single-instance check
                // or opening the log; nothing is logged here.
                exitCode |= ERROR_APP_FAILURE;
                return exitCode;
            }
        }

        /// <summary>
        /// The exit-code lines print the same constants Main combines, so the numbers shown always
        /// match.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine("IXVEVO Elite Thunderbolt 3 Docking Station - Firmware Multi-installer");
            Console.WriteLine(" Usage:");
            Console.WriteLine("     SyvoLin.exe [option]");
            Console.WriteLine("     Options:");
            Console.WriteLine("         -s                 silent mode");
            Console.WriteLine("         -l                 log to SyvoLin.log");
            Console.WriteLine("         -l:[alt log path]  log to SyvoLin.log but copy to alt path at the end");
            Console.WriteLine("         -a                 auto-advance thru application (interactive mode)");
            Console.WriteLine("     Return Codes:");
            Console.WriteLine("         "  + ERROR_SUCCESS + "  success");
            Console.WriteLine("      - or a bitmask of the following -");
            Console.WriteLine("         " + ERROR_APP_FAILURE + "  app failure");
            Console.WriteLine("         " + ERROR_DEVICE_NOT_READY + "  device not ready");
            Console.WriteLine("         " + ERROR_UPDATE_FAILURE + "  firmware update failure");
            Console.WriteLine("         " + ERROR_USER_CANCELLED + "  user cancelled");

            Console.WriteLine("--------------------------------------------------------------------------------------");
        }
    }
}
