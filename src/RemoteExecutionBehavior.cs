/*
 * Runs a hydraulic executable on a remote compute node. PrepareRunInformation must run first: it
 * sets the static connection URL template on RemoteProcess, which every remote process then
 * shares, and it returns the process description. Execute takes that description and starts the
 * job, then reports the machine and job id as progress. It polls until the process exits, and
 * finally logs and returns the process output. Cancellation stops the remote job before the
 * cancellation exception is thrown.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using FendaVia.ComputeManager.Client;
using FendaVia.ComputeManager.Node;
using FendaVia.Em2s;


namespace FendaVia.Influx.Model.Hydraulic
  {
  public static class RemoteExecutionBehavior
    {
    private const string SecureBaseUrl = "https://";
    private const string BaseUrl = "http://";

    [ExcludeFromCodeCoverage(Justification = "Calls external dll")]
    public static string Execute(RemoteProcessInformation remoteProcessInformation, RemoteExecutionContext context) {
      using var remoteProcess = new RemoteProcess(remoteProcessInformation);

      JobStatus status = remoteProcess.StartRemoteExecution(context.JobUniqueName, context.JobDescription, string.Empty);

      context.TaskProgress.ReportOperation(StringHelper.FormatCurrentCulture(context.TaskProgressResource, remoteProcessInformation.MachineName, status.Id));

      while (!remoteProcess.HasExited) {
        if (context.CancellationToken.IsCancellationRequested) {
          // The remote job is stopped first, so it does not keep running after the local caller
          // has given up.
          remoteProcess.StopRemoteExecution();
          context.CancellationToken.ThrowIfCancellationRequested();
        }
        // Waits up to 500 ms but returns as soon as cancellation is signalled, so a cancel is
        // noticed without a full delay.
        context.CancellationToken.WaitHandle.WaitOne(500);
      }

      context.Logger.LogInformation(context.EndOfProcess);

      return remoteProcess.GetOutput();
    }

    public static RemoteProcessInformation PrepareRunInformation(RemoteProcessInformationContext context) {
      // The doubled braces leave a literal {0} placeholder in the template.
      string remoteUrl = context.UseSsl ? $"{SecureBaseUrl}{{0}}" : $"{BaseUrl}{{0}}";

      if (!string.IsNullOrEmpty(context.RemoteNodePort)) {
        remoteUrl = $"{remoteUrl}:{context.RemoteNodePort}/";
      } else {
        remoteUrl += context.UseSsl ? string.Empty : ":8252/";
      }

      // This is a static setting, so it affects every RemoteProcess created afterwards, not only
      // this run.
      RemoteProcess.ConnectionUrlTemplate = remoteUrl;

      context.Logger.LogInformation(context.ProcessStartLog);

      return new RemoteProcessInformation(context.RemoteNodeAddress, context.ExecutableProfileName, ".") {
        MaxExecutingDelay = context.ExecutionTimeout,
        // Sent information to remote node
        UserName = context.RemoteNodeUserName,
        Password = context.RemoteNodePassword,
        CommandLineArguments = $"\"{context.RunDirectory}\""
      };
    }
  }
}
