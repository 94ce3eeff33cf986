/*
 * Gives each tool its own folder, SyvoLin/<name> beside the running assembly, and fills it from
 * the assembly's embedded resources at construction. It also holds the state that the ITool
 * properties read back: versions, status, exit code and messages. Subclasses fill that state in
 * through CheckPrerequisites and Run, and Cleanup deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SyvoLin.Tools
{
    /// <summary>
    /// Base of the tools. The constructor extracts the tool's embedded files into toolPath, so the
    /// tool is ready to check and run.
    /// </summary>
    public abstract class ToolBase : ITool
    {
        protected string name;
        protected string description;
        protected string toolPath;
        protected string existVersion = string.Empty;
        protected string newVersion = string.Empty;
        protected FirmwareStatus firmwareStatus = FirmwareStatus.NotSet;
        protected int exitCode = 0;
        protected List<string> messages = new List<string>();
        protected List<string> resourceFilePaths = new List<string>();

        protected ToolBase(string name, string description)
        {
            this.name = name;
            this.description = description;
            // For example, the name ASM1074 with the assembly at C:\App\x.exe gives
            // C:\App\SyvoLin\ASM1074.
            this.toolPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SyvoLin", name);
            // ExtractFiles is virtual and called from here, so an override runs before the
            // subclass constructor body has set its own fields.
            ExtractFiles();
        }

        /// <summary>
        /// Extracts the resources named SyvoLin.Tools.&lt;name&gt;.&lt;file name&gt; into toolPath.
        /// </summary>
        protected virtual void ExtractFiles()
        {
            // CreateDirectory does nothing when the folder already exists, so a second
            // construction does not fail here.
            Directory.CreateDirectory(toolPath);
            resourceFilePaths.AddRange(Util.ExtractEmbeddedResourcesWithPrefix("SyvoLin.Tools." + name, toolPath));
        }

        public string Name { get { return name; } }
        public string Description { get { return description; } }
        public string ExistVersion { get { return existVersion; } }
        public string NewVersion { get { return newVersion; } }
        public FirmwareStatus Status { get { return firmwareStatus; } }
        public int ExitCode { get { return exitCode; } }
        public bool RebootRecommended { get { return false; } }
        /// <summary>
        /// Joins the messages one per line; an empty list gives an empty string.
        /// </summary>
        public string Messages { get { return string.Join(Environment.NewLine, messages); } }

        public abstract void Run();
        public abstract bool CheckPrerequisites();

        public void Cleanup()
        {
            if (Directory.Exists(toolPath))
            {
                // The recursive delete removes the extracted files and anything the tool wrote
                // there. Extraction happens only in the constructor, so the same instance cannot
                // find its files again after Cleanup.
                Directory.Delete(toolPath, true);
            }
        }
    }
}
