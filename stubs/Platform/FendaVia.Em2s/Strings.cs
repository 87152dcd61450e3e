// Stand-in for the platform's string formatting helpers (invariant and current culture).
namespace FendaVia.Em2s;

using System.Globalization;

public static class StringExtensions
{
    public static string FormatInvariantCulture(this string format, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, format, args);
}

public static class StringHelper
{
    public static string FormatCurrentCulture(string format, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, format, args);
}
