/*
 * Names the aggregation applied to hydraulic model data; None is zero.
 */
namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
    public enum HydraulicModelDataAggregation
    {
        None = 0,
        Min = 1,
        Max = 2,
        Avg = 4
    }
}
