/*
 * Builds standard rain boundary inputs by passing each rain boundary configuration, with the run
 * window from startInfo, to the rain converter and collecting all results in one list.
 */
using System.Collections.Generic;
using FendaVia.Influx.Execution;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Class responsible to build both standard and spatial rain boundaries inputs.
    /// </summary>
    public class HydraulicRainBoundariesBuilder
    {
        private readonly RunConfiguration runConfiguration;
        private readonly IInfluxTaskExecutionContext context;
        private readonly HydraulicModelRunStartInfo startInfo;

        public HydraulicRainBoundariesBuilder(RunConfiguration runConfiguration, IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo)
        {
            ValidationHelper.IsNotNull(runConfiguration);
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(startInfo);

            this.runConfiguration = runConfiguration;
            this.context = context;
            this.startInfo = startInfo;
        }

        public IEnumerable<HydraulicModelStandardRainBoundariesInput> BuildRainBoundariesConditions()
        {
            var inputs = new List<HydraulicModelStandardRainBoundariesInput>();
            // The converter is resolved on each call, not in the constructor.
            var rainBoundariesConditionsConverter = context.ServiceProvider.GetService<IHydraulicModelRainBoundariesConditionsConverter>();
            foreach (var rainBoundaryConfig in this.runConfiguration.RainBoundaryConfigurations)
            {
                // StartTime and EndTime are derived from startInfo at call time. With a
                // TimeOfForecast of 12:00, a Hindcast of 6 hours and a Forecast of 24 hours, the
                // window runs from 06:00 to 12:00 the next day, and any Hindcast change made
                // earlier by hotstart handling is reflected.
                inputs.AddRange(rainBoundariesConditionsConverter.Convert(new ConvertRainBoundaryContext(rainBoundaryConfig, startInfo.StartTime, startInfo.EndTime, startInfo.InputTimeStep)));
            }
            return inputs;
        }
    }
}
