using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Runs of one program share its folder, and in-process tests set the process's environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FwUpdater.Tests
{
    /// <summary>
    /// A stand-in dock seeded in a temp folder; programs run on it through the README's start
    /// command, stubs/on-dock, in a temp working folder.
    /// </summary>
    public sealed class Dock : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries' folder until it reaches the folder that holds
        /// FwUpdater.sln.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// For a base directory such as .../bin/Debug/net48/, trimming the slash, taking the parent
        /// and then its name gives Debug, so Built looks in the tests' own configuration.
        /// </summary>
        static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
        static readonly string StandinDock = Built("stubs/StandinDock", "StandinDock.exe");

        /// <summary>
        /// The folder name comes from a GUID without dashes, so two docks never share state files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dock-" + Guid.NewGuid().ToString("N"));
        public readonly string WorkDir;

        public Dock()
        {
            WorkDir = Path.Combine(Dir, "work");
            Directory.CreateDirectory(WorkDir);
            // Seeding must report seeded, so a half-made dock fails here rather than later.
            Assert.Contains("seeded", Run(StandinDock, "seed " + Dir));
        }

        static string FindRoot(string dir)
        {
            return File.Exists(Path.Combine(dir, "FwUpdater.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public static string Built(string project, string file)
        {
            return Path.Combine(Root, project, "bin", Configuration, "net48", file);
        }

        public string Run(string exe, string args)
        {
            int exitCode;
            return Run(exe, args, out exitCode);
        }

        public string Run(string exe, string args, out int exitCode)
        {
            // Dir and exe are quoted so their paths reach the wrapper whole, while args goes in
            // unquoted so that callers can pass several arguments.
            return Start(Path.Combine(Root, "stubs/on-dock"), "\"" + Dir + "\" mono \"" + exe + "\" " + args, WorkDir, out exitCode);
        }

        public static string Start(string file, string args, string workDir, out int exitCode)
        {
            var startInfo = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workDir
            };
            using (var process = Process.Start(startInfo))
            {
                // Stdout is read to the end before waiting, because waiting first could block a
                // child that has filled the pipe.
                string output = process.StandardOutput.ReadToEnd();
                // A child still running after two minutes fails the test instead of hanging the
                // whole run.
                Assert.True(process.WaitForExit(120000), file + " " + args + " did not end");
                exitCode = process.ExitCode;
                return output;
            }
        }

        /// <summary>
        /// A Thunderbolt image: NVM version (hex), PD version (decimal), device id (hex).
        /// </summary>
        public void MakeThunderbolt(string file, string nvmPdAndDeviceId)
        {
            // The file is relative to WorkDir, so ../name lands in Dir itself, next to the dock's
            // own images.
            Run(StandinDock, "tbt \"" + Path.Combine(WorkDir, file) + "\" " + nvmPdAndDeviceId);
        }

        public void MakeImages(string folder)
        {
            Run(StandinDock, "images \"" + Path.Combine(WorkDir, folder) + "\"");
        }

        public string State(string chip)
        {
            return File.ReadAllText(Path.Combine(Dir, chip + ".state"));
        }

        /// <summary>
        /// Points this test process, and what it starts, at the dock.
        /// </summary>
        public void UseInProcess()
        {
            Environment.SetEnvironmentVariable("STANDIN_DIR", Dir);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
            string path = Path.Combine(Root, "stubs/path");
            // The prefix check stops repeated calls in one process from adding the stubs folder
            // again; entries are joined with ':' as on Unix.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(path))
                Environment.SetEnvironmentVariable("PATH", path + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            // The recursive delete also removes the work folder and every state file a test wrote.
            Directory.Delete(Dir, true);
        }
    }
}
