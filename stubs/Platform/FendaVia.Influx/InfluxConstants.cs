// Stand-in for the platform's Influx constants (data contract namespaces).
namespace FendaVia.Influx;

public static class InfluxConstants
{
    public const string HydraulicContractNamespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0";
}
