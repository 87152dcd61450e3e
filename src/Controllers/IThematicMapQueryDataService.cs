/*
 * Builds thematic map data from a map view configuration and a query.
 */
namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
    public interface IThematicMapQueryDataService
    {
        HydraulicModelMapData GetData(HydraulicModelMapViewConfiguration viewConfiguration, HydraulicModelMapQuery query);
    }
}
