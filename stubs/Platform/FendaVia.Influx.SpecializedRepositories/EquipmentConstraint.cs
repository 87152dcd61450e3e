// Stand-in for the platform's equipment constraint records (worksite restrictions on plant equipment over a period).
namespace FendaVia.Influx.SpecializedRepositories;

/// <summary>What a constraint acts on.</summary>
public enum ConstraintType
{
    PumpState = 2,
    PumpFlow = 3,
    Flow = 4,
    GateClosed = 5,
    GateOpened = 6,
    GatePosition = 7,
    UpstreamLevel = 8,
    DownstreamLevel = 9,
}

/// <summary>
/// How a constraint is taken into a run. The worksite priority options map onto these values:
/// "skip" (OnHasBeenMemorizedVolume) is a shut-down, "override forecast" (OnRemainingDelayDuration)
/// applies from the forecast time only, "override observed and forecast" (OnRemainingFillDuration)
/// applies over the whole run.
/// </summary>
public enum EquipmentConstraintPriority
{
    None = 0,
    OnRemainingFillDuration = 2,
    OutOfOrder = 4,
    ShutDown = 5,
    OverrideForecast = 6,
    OnHasBeenMemorizedVolume = ShutDown,
    OnRemainingDelayDuration = OverrideForecast,
}

/// <summary>A constraint on one equipment entity from <see cref="StartDate"/> to <see cref="EndDate"/>.</summary>
public class EquipmentConstraint
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public InfluxEntity Entity { get; set; }

    public ConstraintType ConstraintType { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public double? Value { get; set; }

    public EquipmentConstraintPriority Priority { get; set; }

    /// <summary>Worksite custom field values by field id (e.g. "PrioriteSurMesureTerrain" → {"id":"2"}).</summary>
    public Dictionary<string, string> CustomFields { get; set; } = new();
}
