// Stand-in for the platform's date helpers and period spans (scheduler periods).
namespace FendaVia.Em2s;

public static class DateTimeExtensions
{
    /// <summary>Rounds down to a whole number of periods since DateTime.MinValue (10:07 with 15 min gives 10:00); the kind is kept.</summary>
    public static DateTime RoundDate(this DateTime value, TimeSpan period) =>
        new DateTime(value.Ticks - (value.Ticks % period.Ticks), value.Kind);
}

public static class DateTimeHelper
{
    /// <summary>The current UTC time without its fraction of second.</summary>
    public static DateTime UtcNowInSeconds => DateTime.UtcNow.RoundDate(TimeSpan.FromSeconds(1));
}

public enum PeriodSpanUnit
{
    Minutes = 0,
}

public class PeriodSpan
{
    public PeriodSpan(int value, PeriodSpanUnit unit)
    {
        Value = value;
        Unit = unit;
    }

    public int Value { get; }

    public PeriodSpanUnit Unit { get; }

    public TimeSpan TimeSpan => Unit switch
    {
        PeriodSpanUnit.Minutes => TimeSpan.FromMinutes(Value),
        _ => throw new NotSupportedException($"Period unit {Unit} is not supported."),
    };
}
