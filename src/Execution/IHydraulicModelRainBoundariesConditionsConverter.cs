/*
 * Converts a rain boundary context into standard rain boundary inputs for the model.
 */
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicModelRainBoundariesConditionsConverter
    {
        IEnumerable<HydraulicModelStandardRainBoundariesInput> Convert(ConvertRainBoundaryContext context);
    }
}
