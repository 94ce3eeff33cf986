/*
 * Installs, repairs and uninstalls MSI packages by running msiexec.exe quietly, with files staged
 * in a TempFiles folder under the current directory. InstallSW first unpacks the resource through
 * FilePackage. Unless isZip is false, it then extracts the resource as a zip into a fresh
 * TempFiles folder and resolves the installer path inside it. RepairSW and UninstallSW build their
 * package paths under TempFiles, so they depend on an earlier extraction. Each msiexec run blocks
 * until it exits, and CheckExitCode turns a failing exit code into an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace FwUpdaterCore
{
    public class ResourceInstaller
    {
        /// <summary>
        /// Paths are only ever appended here, and nothing reads them back.
        /// </summary>
        static List<string> sm_resourcesInstalled = new List<string>();

        /// <summary>
        /// A failed unpack, extract or install throws to the caller.
        /// </summary>
        public static void InstallSW(string resourceName, byte[] resource, string InstallerPathAndName, bool isZip = true )
        {
            try
            {
                            
                // This function will extract the packaged install package.
                FilePackage.Instance.UnpackFwFile(resource, resourceName);

                // Declare variables
                string InstallFilePath = InstallerPathAndName;

                // We want to extract the zip file unless it was noted as a false.
                if (isZip)
                {
                    // Paths are built from the working directory at the time of the call, so the
                    // other methods find the same files only if the working directory has not
                    // changed.
                    string extractRootDirectory = Directory.GetCurrentDirectory();
                    string SwPreReqInFilePath = extractRootDirectory + "\\" + resourceName;
                    string ExtractDirPath = extractRootDirectory + "\\TempFiles";
                    // ZipFile.ExtractToDirectory throws when a file it would write already exists,
                    // so any earlier TempFiles folder is removed first.
                    DeleteDirectoryAndContents(ExtractDirPath);
                    ZipFile.ExtractToDirectory(SwPreReqInFilePath, ExtractDirPath);

                    // Remove the unpacked package
                    FilePackage.Instance.RemoveUnpackedFiles();

                    // For zip packages, InstallerPathAndName is relative to TempFiles:
                    // "SWprerequisite\\setup.msi" becomes
                    // <cwd>\TempFiles\SWprerequisite\setup.msi. Without a zip, the name is used
                    // exactly as given.
                    InstallFilePath = extractRootDirectory + "\\TempFiles\\" + InstallerPathAndName;
                }

                // Add the location and name of the msi file to a list that will be used to uninstall it later
                sm_resourcesInstalled.Add(InstallFilePath);

                // Install the application
                using (var process = new Process
                {
                    StartInfo =
                {
                        FileName = "msiexec.exe",
                        Arguments = string.Format(@"/qn /i ""{0}"" ALLUSERS=1 AGREETOLICENSE=YES", InstallFilePath),
                        CreateNoWindow = true
                    }
                })
                {
                    // Runs msiexec with /qn (no user interface) and /i on the quoted path, so
                    // spaces in the path are kept, and passes the ALLUSERS and AGREETOLICENSE
                    // properties.
                    process.Start();
                    // Blocks until msiexec exits.
                    process.WaitForExit();
                    CheckExitCode(process);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// msiexec succeeds with 0, or with 1641 or 3010 when a restart is started or needed.
        /// </summary>
        private static void CheckExitCode(Process process)
        {
            // For example, exit code 3010 passes, while 1603 throws "msiexec.exe failed with exit
            // code 1603.".
            if (process.ExitCode != 0 && process.ExitCode != 1641 && process.ExitCode != 3010)
                throw new Exception(string.Format("msiexec.exe failed with exit code {0}.", process.ExitCode));
        }

        public static void CleanUpTempDirectories()
        {
            DeleteDirectoryAndContents(Directory.GetCurrentDirectory() + "\\TempFiles");
        }

        /// <summary>
        /// Removes the package at the fixed path TempFiles\SWprerequisite\setup.msi with /x. The
        /// package is named by its path, so the file must still be there. Afterwards TempFiles is
        /// deleted, and the CleanUpTempDirectories call finds no folder left and does nothing.
        /// </summary>
        public static void UninstallSW()
        {
            try
            {
                string extractRootDirectory = Directory.GetCurrentDirectory();
                using (var process = new Process
                {
                    StartInfo =
                    {
                        FileName = "msiexec.exe",
                        Arguments = string.Format(@"/qn /x ""{0}"" ALLUSERS=1 AGREETOLICENSE=YES",extractRootDirectory + "\\TempFiles\\SWprerequisite\\setup.msi"),
                        CreateNoWindow = true
                    }
                })
                {
                    process.Start();
                    process.WaitForExit();
                    CheckExitCode(process);
                }

                DeleteDirectoryAndContents(extractRootDirectory + "\\TempFiles");
                CleanUpTempDirectories();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// /f repairs the product from the package at TempFiles\&lt;installerPathAndName&gt;, so
        /// the extracted files must still be present.
        /// </summary>
        public static void RepairSW(string installerPathAndName)
        {
            try
            {
                string extractRootDirectory = Directory.GetCurrentDirectory();
                using (var process = new Process
                {
                    StartInfo =
                    {
                        FileName = "msiexec.exe",
                        Arguments = string.Format(@"/qn /f ""{0}"" ALLUSERS=1 AGREETOLICENSE=YES",extractRootDirectory + "\\TempFiles\\" + installerPathAndName),
                        CreateNoWindow = true
                    }
                })
                {
                    process.Start();
                    process.WaitForExit();
                    CheckExitCode(process);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Deletes the top-level files, then each subdirectory recursively, and then the empty
        /// directory itself; a directory that does not exist is left alone without error.
        /// </summary>
        private static void DeleteDirectoryAndContents(string directoryName)
        {
            var directory = new DirectoryInfo(directoryName);
            if (directory.Exists)
            {
                foreach (var fileInfo in directory.GetFiles()) { fileInfo.Delete(); }
                foreach (var subDirectoryInfo in directory.GetDirectories()) { subDirectoryInfo.Delete(true); }

                directory.Delete();
            }
        }
    }
}
