using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
	/// <summary>
	/// Remote execution context.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public sealed record RemoteExecutionContext
	{
		/// <summary>
		/// Job unique name.
		/// </summary>
		public string JobUniqueName { get; init; }

		/// <summary>
		/// Job description.
		/// </summary>
		public string JobDescription { get; init; }

		/// <summary>
		/// Task progress reference.
		/// </summary>
		public TaskProgress TaskProgress { get; init; }

		/// <summary>
		/// Task progress resource uri.
		/// </summary>
		public string TaskProgressResource { get; init; }

		/// <summary>
		/// Cancellation token.
		/// </summary>
		public CancellationToken CancellationToken { get; init; }

		/// <summary>
		/// End of process string on remote process.
		/// </summary>
		public string EndOfProcess { get; init; }

		/// <summary>
		/// Logger instance.
		/// </summary>
		public ILogger Logger { get; init; }
	}
}
