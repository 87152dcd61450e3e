// Stand-in for the compute manager's description of a job to run on a compute node.
namespace FendaVia.ComputeManager.Node;

public class RemoteProcessInformation
{
    /// <param name="machineName">Node meant to run the job (only reported: jobs run on this machine).</param>
    /// <param name="executableProfileName">Profile naming the command to run (see RemoteProcess.Profiles).</param>
    /// <param name="workingDirectory">Folder the job runs in.</param>
    public RemoteProcessInformation(string machineName, string executableProfileName, string workingDirectory)
    {
        MachineName = machineName;
        ExecutableProfileName = executableProfileName;
        WorkingDirectory = workingDirectory;
    }

    public string MachineName { get; }

    public string ExecutableProfileName { get; }

    public string WorkingDirectory { get; }

    /// <summary>The job is stopped when it runs longer (no limit when zero).</summary>
    public TimeSpan MaxExecutingDelay { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    /// <summary>Arguments appended to the profile's command.</summary>
    public string CommandLineArguments { get; set; }
}
