/*
 * Kinds of hydraulic model results; Flow is zero, the enum default.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public enum HydraulicModelResultType
    {
        Flow = 0,
        WaterLevel = 1,
        Speed = 2,
        OpeningPercentage = 3,
        Volume = 4,
        GatePosition = 5,
        RainfallRate = 6,
        Capacity = 7,
        Pollutant = 8
    }
}
