using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
	/// <summary>
	/// Remote process information context.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public sealed record RemoteProcessInformationContext
	{
		/// <summary>
		/// Executable profile name.
		/// </summary>
		public string ExecutableProfileName { get; init; }

		/// <summary>
		/// Remote listener port.
		/// </summary>
		public string RemoteNodePort { get; init; }

		/// <summary>
		/// Remote listener ip address.
		/// </summary>
		public string RemoteNodeAddress { get; init; }

		/// <summary>
		/// User name on remote listener machine.
		/// </summary>
		public string RemoteNodeUserName { get; init; }

		/// <summary>
		/// Password on remote listener machine.
		/// </summary>
		public string RemoteNodePassword { get; init; }

		/// <summary>
		/// Executable run directory path.
		/// </summary>
		public string RunDirectory { get; init; }

		/// <summary>
		/// Indicates if ssl connection on remote console.
		/// </summary>
		public bool UseSsl { get; init; }

		/// <summary>
		/// Remote execution timeout.
		/// </summary>
		public TimeSpan ExecutionTimeout { get; init; }

		/// <summary>
		/// Process log file.
		/// </summary>
		public string ProcessStartLog { get; init; }

		/// <summary>
		/// Logger instance.
		/// </summary>
		public ILogger Logger { get; init; }
	}
}
