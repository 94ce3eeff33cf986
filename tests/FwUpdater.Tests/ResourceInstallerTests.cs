using FwUpdaterCore;
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace FwUpdater.Tests
{
    /// <summary>
    /// Runs in the dock's working folder, with the msiexec.exe stand-in first on PATH.
    /// </summary>
    public class ResourceInstallerTests
    {
        const string Msi = @"SWprerequisite\setup.msi";

        static void InDock(Action<Dock, string> test)
        {
            // The current folder is shared by the whole process, so it is saved here and restored
            // in finally, even when a test fails and before the dock folder is deleted.
            string currentDir = Directory.GetCurrentDirectory();
            using (var dock = new Dock())
            {
                dock.UseInProcess();
                Directory.SetCurrentDirectory(dock.WorkDir);
                try
                {
                    test(dock, Path.Combine(dock.Dir, "msiexec.log"));
                }
                finally
                {
                    Directory.SetCurrentDirectory(currentDir);
                }
            }
        }

        static byte[] Package()
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the stream usable after the archive is disposed, and the archive
                // only writes its central directory on dispose, so ToArray has to come after the
                // inner usings close.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(zip.CreateEntry("SWprerequisite/setup.msi").Open()))
                {
                    writer.Write("msi");
                }
                return stream.ToArray();
            }
        }

        [Fact]
        public void Install_unzips_the_package_into_TempFiles_and_installs_its_msi()
        {
            InDock((dock, log) =>
            {
                ResourceInstaller.InstallSW("package.zip", Package(), Msi);

                // The zip is deleted once it has been unpacked.
                Assert.False(File.Exists("package.zip"));
                Assert.Equal("msi", File.ReadAllText("TempFiles/SWprerequisite/setup.msi"));
                // msiexec gets /i with the absolute path of the unpacked msi under the working
                // folder.
                Assert.Equal(new[] { "msiexec.exe /i " + dock.WorkDir + "/TempFiles/SWprerequisite/setup.msi" }, File.ReadAllLines(log));
            });
        }

        [Fact]
        public void Repair_and_uninstall_run_on_the_installed_package_and_uninstall_removes_TempFiles()
        {
            InDock((dock, log) =>
            {
                ResourceInstaller.InstallSW("package.zip", Package(), Msi);
                ResourceInstaller.RepairSW(Msi);
                ResourceInstaller.UninstallSW();

                string msi = dock.WorkDir + "/TempFiles/SWprerequisite/setup.msi";
                Assert.Equal(new[] { "msiexec.exe /i " + msi, "msiexec.exe /f " + msi, "msiexec.exe /x " + msi }, File.ReadAllLines(log));
                // Uninstall also deletes the TempFiles folder.
                Assert.False(Directory.Exists("TempFiles"));
            });
        }

        [Fact]
        public void Install_throws_on_a_corrupt_package_and_on_a_failing_msiexec()
        {
            InDock((dock, log) =>
            {
                // A bad zip throws before msiexec runs, so no log file exists yet.
                Assert.ThrowsAny<InvalidDataException>(() => ResourceInstaller.InstallSW("package.zip", new byte[] { 1, 2 }, Msi));
                Assert.False(File.Exists(log));

                // The stand-in's 1619 (package not found) comes back cut to 8 bits on Linux.
                var exception = Assert.Throws<Exception>(() => ResourceInstaller.InstallSW("package.zip", Package(), @"SWprerequisite\other.msi"));
                // 1619 minus six times 256 leaves 83.
                Assert.Equal("msiexec.exe failed with exit code 83.", exception.Message);
            });
        }

        [Fact]
        public void Install_without_zip_installs_the_unpacked_file_itself()
        {
            InDock((dock, log) =>
            {
                // With the last argument false, the bytes are written as the named file, and that
                // file is installed directly by its relative path.
                ResourceInstaller.InstallSW("setup.msi", new byte[] { 1, 2 }, "setup.msi", false);

                Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes("setup.msi"));
                Assert.Equal(new[] { "msiexec.exe /i setup.msi" }, File.ReadAllLines(log));
            });
        }
    }
}
