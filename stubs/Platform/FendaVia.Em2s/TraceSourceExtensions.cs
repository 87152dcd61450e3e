// Stand-in for the platform's tracing helpers over System.Diagnostics.TraceSource.
namespace FendaVia.Em2s;

using System.Diagnostics;

public static class TraceSourceExtensions
{
    public static TraceSource Create(this string name) => new TraceSource(name);

    public static void TraceVerbose(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Verbose, 0, message);

    public static void TraceWarning(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Warning, 0, message);

    public static void TraceError(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Error, 0, message);
}
