/*
 * Keeps the scalar data sources related to catchments of a run configuration.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic
{
    public interface IReadableSourcesFilterable
    {
        List<HydraulicModelScalarDataSource> FilterCatchmentsRelatedSources(RunConfiguration runConfiguration, IEnumerable<HydraulicModelScalarDataSource> sources);
    }
}
