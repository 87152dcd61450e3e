// Stand-in for the compute manager client: runs the job of an executable profile as a local child process.
using System.Diagnostics;
using System.Text;
using FendaVia.ComputeManager.Node;

namespace FendaVia.ComputeManager.Client;

/// <summary>State of a started job.</summary>
public class JobStatus
{
    public JobStatus(int id)
    {
        Id = id;
    }

    /// <summary>The job's process id.</summary>
    public int Id { get; }
}

/// <summary>
/// A job started on "a compute node": here a child process on this machine, running the command the host configured
/// for the executable profile in <see cref="Profiles"/>. Nothing is contacted over the network.
/// </summary>
public sealed class RemoteProcess : IDisposable
{
    private readonly RemoteProcessInformation information;
    private readonly StringBuilder output = new();
    private Process process;
    private Timer timeoutTimer;

    public RemoteProcess(RemoteProcessInformation information)
    {
        this.information = information;
    }

    /// <summary>URL template of the compute nodes; only kept, nothing connects to it.</summary>
    public static string ConnectionUrlTemplate { get; set; }

    /// <summary>Host setting: executable profile name -> command line (e.g. "dotnet path/to/solver.dll").</summary>
    public static Dictionary<string, string> Profiles { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public bool HasExited => process == null || process.HasExited;

    /// <summary>Starts the profile's command with the information's arguments, then <paramref name="arguments"/>.</summary>
    public JobStatus StartRemoteExecution(string jobName, string jobDescription, string arguments)
    {
        if (!Profiles.TryGetValue(information.ExecutableProfileName ?? string.Empty, out var command))
        {
            throw new InvalidOperationException(
                $"No command is configured for the executable profile '{information.ExecutableProfileName}' (job '{jobName}').");
        }

        var (fileName, commandArguments) = SplitCommand(command);
        var allArguments = string.Join(" ", new[] { commandArguments, information.CommandLineArguments, arguments }
            .Where(part => !string.IsNullOrWhiteSpace(part)));
        process = new Process
        {
            StartInfo = new ProcessStartInfo(fileName, allArguments)
            {
                WorkingDirectory = Path.GetFullPath(information.WorkingDirectory ?? "."),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }
        };
        process.OutputDataReceived += (_, e) => Append(e.Data);
        process.ErrorDataReceived += (_, e) => Append(e.Data);
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        if (information.MaxExecutingDelay > TimeSpan.Zero)
        {
            timeoutTimer = new Timer(_ => Stop($"Job stopped: it ran longer than {information.MaxExecutingDelay}."),
                null, information.MaxExecutingDelay, Timeout.InfiniteTimeSpan);
        }

        return new JobStatus(process.Id);
    }

    public void StopRemoteExecution() => Stop("Job stopped on request.");

    /// <summary>Standard output and error of the job (complete once it has exited).</summary>
    public string GetOutput()
    {
        if (process != null && process.HasExited)
        {
            process.WaitForExit(); // flushes the asynchronous output readers
        }

        lock (output)
        {
            return output.ToString();
        }
    }

    public void Dispose()
    {
        timeoutTimer?.Dispose();
        if (!HasExited)
        {
            Stop("Job stopped: its client was disposed.");
        }

        process?.Dispose();
    }

    private void Stop(string reason)
    {
        try
        {
            if (HasExited)
            {
                return;
            }

            Append(reason);
            process.Kill(entireProcessTree: true);
            process.WaitForExit();
        }
        catch (InvalidOperationException)
        {
            // exited (or disposed) meanwhile
        }
    }

    private void Append(string line)
    {
        if (line == null)
        {
            return;
        }

        lock (output)
        {
            output.AppendLine(line);
        }
    }

    private static (string FileName, string Arguments) SplitCommand(string command)
    {
        command = command.Trim();
        int end;
        if (command.StartsWith('"'))
        {
            end = command.IndexOf('"', 1);
            return end < 0
                ? (command.Trim('"'), string.Empty)
                : (command[1..end], command[(end + 1)..].Trim());
        }

        end = command.IndexOf(' ');
        return end < 0 ? (command, string.Empty) : (command[..end], command[(end + 1)..].Trim());
    }
}
