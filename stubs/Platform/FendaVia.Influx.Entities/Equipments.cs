// Stand-in for the platform's field equipment entities: level sensors, flow meters and rectangular gates.
namespace FendaVia.Influx.Entities;

using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

/// <summary>A sensor measuring a water height above its zero elevation, or a level.</summary>
public class SensorWithLevel : InfluxEntity
{
    public ScalarTimeSeries HeightTimeSeries
    {
        get => HeightTimeSeriesReference.Instance;
        set => HeightTimeSeriesReference.Instance = value;
    }

    public ScalarTimeSeries LevelTimeSeries
    {
        get => LevelTimeSeriesReference.Instance;
        set => LevelTimeSeriesReference.Instance = value;
    }

    /// <summary>Elevation of the sensor's zero, added to heights to give levels.</summary>
    [ConfigurationPersistable]
    public double ZeroElevation { get; set; }

    [ConfigurationPersistable]
    [DataMember(Name = nameof(HeightTimeSeries))]
    private EntityReference<ScalarTimeSeries> HeightTimeSeriesReference { get; set; } = new EntityReference<ScalarTimeSeries>();

    [ConfigurationPersistable]
    [DataMember(Name = nameof(LevelTimeSeries))]
    private EntityReference<ScalarTimeSeries> LevelTimeSeriesReference { get; set; } = new EntityReference<ScalarTimeSeries>();
}

public class LevelMeter : SensorWithLevel
{
}

public class FlowMeter : SensorWithLevel
{
}

public enum OpeningDirectionEnum
{
    /// <summary>The gate opens upward: water flows over it.</summary>
    Up = 0,

    /// <summary>The gate opens downward: water flows under it.</summary>
    Down = 1,
}

public class RectangularGate : InfluxEntity
{
    /// <summary>Position of the gate when 0 % open.</summary>
    [ConfigurationPersistable]
    public double ZeroPercentOpenPosition { get; set; }

    /// <summary>Position of the gate when 100 % open.</summary>
    [ConfigurationPersistable]
    public double HundredPercentOpenPosition { get; set; }

    [ConfigurationPersistable]
    public double LowInvert { get; set; }

    [ConfigurationPersistable]
    public double OrificeHeight { get; set; }

    [ConfigurationPersistable]
    public OpeningDirectionEnum OpeningDirection { get; set; }

    public ScalarTimeSeries GatePercentPositionTimeSeries
    {
        get => GatePercentPositionTimeSeriesReference.Instance;
        set => GatePercentPositionTimeSeriesReference.Instance = value;
    }

    [ConfigurationPersistable]
    [DataMember(Name = nameof(GatePercentPositionTimeSeries))]
    private EntityReference<ScalarTimeSeries> GatePercentPositionTimeSeriesReference { get; set; } = new EntityReference<ScalarTimeSeries>();
}
