/*
 * Turns run inputs into per-element boundary inputs. There are two conversions for flow, one from
 * time series and one from catchments, which share ConvertFlowBoundaryContext, and one for levels.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicModelBoundariesConditionsConverter
    {
        IEnumerable<HydraulicModelElementBoundariesInput> ConvertFlowTimeSeriesToBoundariesInputs(ConvertFlowBoundaryContext context);

        IEnumerable<HydraulicModelElementBoundariesInput> ConvertLevelBoundaries(ConvertLevelBoundaryContext context);

        IEnumerable<HydraulicModelElementBoundariesInput> ConvertFlowCatchmentsToBoundariesInputs(ConvertFlowBoundaryContext context);
    }
}
