// Stand-in for the platform's small Influx value types: geographic location, time interval, kinds of samples.
namespace FendaVia.Influx;

/// <summary>A WGS84 position.</summary>
public class Location
{
    public double Longitude { get; set; }

    public double Latitude { get; set; }
}

public class InfluxPeriodInterval
{
    public InfluxPeriodInterval(DateTime startTime, DateTime endTime)
    {
        StartTime = startTime;
        EndTime = endTime;
    }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }
}

/// <summary>Which samples a query reads: observed ones, the best available (observed then forecast), or forecasts.</summary>
public enum DataSamplesTypes
{
    Available = 0,
    BestAvailable = 1,
    Forecast = 2,
}
