/*
 * Declares the status values a firmware tool reports and the members each tool exposes: name,
 * description, installed and target versions, a check, an update run, cleanup, and the results of
 * those runs.
 */
namespace SyvoLin
{
    public enum FirmwareStatus
    {
        NotSet = -1,
        UpToDate = 0,
        OutOfDate,
        Unknown,
        DeviceNotFound,
        ToolFailed
    }

    /// <summary>
    /// All tool classes must implement this interface.
    /// </summary>
    public interface ITool
    {
        string Name { get; }
        string Description { get; }
        
        string ExistVersion { get; }
        string NewVersion { get; }

        void Run();
        bool CheckPrerequisites();

        void Cleanup();

        FirmwareStatus Status { get; }
        int ExitCode { get; }
        bool RebootRecommended { get; }
        string Messages { get; }
    }
}
