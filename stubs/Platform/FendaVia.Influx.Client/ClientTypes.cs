// Stand-in for the platform's web client types: samples, formatted values and interval queries as the web API exchanges them.
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client;

public enum ClientDataSampleValidity
{
    Valid = 0,
    Invalid = 1,
    Missing = 2,
}

/// <summary>A sample as the client sees it.</summary>
public class ClientDataSample
{
    public ClientDataSample(IDataSample dataSample)
        : this(dataSample.Time, TimeSpan.Zero,
            dataSample.IsMissing ? ClientDataSampleValidity.Missing
            : dataSample.IsValid ? ClientDataSampleValidity.Valid : ClientDataSampleValidity.Invalid,
            dataSample.UpdatedTime)
    {
    }

    public ClientDataSample(DateTime time, TimeSpan duration, ClientDataSampleValidity validity, DateTime updatedTime)
    {
        Time = time;
        Duration = duration;
        Validity = validity;
        UpdatedTime = updatedTime;
    }

    public DateTime Time { get; set; }

    public TimeSpan Duration { get; set; }

    public ClientDataSampleValidity Validity { get; set; }

    public DateTime UpdatedTime { get; set; }
}

/// <summary>A value in display unit with its text (value and unit symbol).</summary>
public class ClientFormattedDoubleValue
{
    public double? Value { get; set; }

    public string FormattedValue { get; set; }

    /// <summary>The value in <paramref name="quantity"/>'s display unit, or as given without a quantity.</summary>
    public static ClientFormattedDoubleValue Create(double? value, Quantity quantity) =>
        quantity?.ConvertAndFormatToDisplayUnit(value)
        ?? new ClientFormattedDoubleValue { Value = value, FormattedValue = value?.ToString(CultureInfo.InvariantCulture) };
}

/// <summary>When a query is made; the default is now.</summary>
public class WebQueryTimeContext
{
    public DateTime QueryTime { get; set; } = DateTime.UtcNow;
}

/// <summary>A query over [StartTime, EndTime].</summary>
public class WebIntervalQuery
{
    public WebIntervalQuery()
    {
    }

    public WebIntervalQuery(DateTime startTime, DateTime endTime)
    {
        StartTime = startTime;
        EndTime = endTime;
    }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public WebQueryTimeContext TimeContext { get; set; } = new();
}
