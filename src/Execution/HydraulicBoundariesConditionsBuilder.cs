/*
 * Builds the flow and level boundary-condition inputs for one run by turning each boundary
 * configuration of the run configuration into converter calls over the run window of startInfo.
 * Every converter call gets startInfo's StartTime, EndTime and InputTimeStep, so the inputs cover
 * the whole hindcast-plus-forecast span. Conditional time series are kept or dropped by testing
 * them against the time of forecast.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Influx.Execution;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Class responsible to build boundaries inputs.
    /// </summary>
    public class HydraulicBoundariesConditionsBuilder
    {
        private readonly RunConfiguration runConfiguration;
        private readonly IInfluxTaskExecutionContext context;
        private readonly IHydraulicModelRunService hydraulicModelRunService;
        private readonly IHydraulicModelBoundariesConditionsConverter boundariesConditionsConverter;
        private readonly HydraulicModelRunStartInfo startInfo;

        public HydraulicBoundariesConditionsBuilder(RunConfiguration runConfiguration, IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, IHydraulicModelRunService hydraulicModelRunService)
        {
            ValidationHelper.IsNotNull(runConfiguration);
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(startInfo);
            ValidationHelper.IsNotNull(hydraulicModelRunService);

            this.runConfiguration = runConfiguration;
            this.context = context;
            this.startInfo = startInfo;
            this.hydraulicModelRunService = hydraulicModelRunService;
            // The converter is resolved once here and then used by both build methods, so it needs
            // to be registered in the context's service provider before either method is called.
            boundariesConditionsConverter = context.ServiceProvider.GetService<IHydraulicModelBoundariesConditionsConverter>();
        }

        public IEnumerable<HydraulicModelElementBoundariesInput> BuildFlowBoundariesConditions()
        {
            var inputs = new List<HydraulicModelElementBoundariesInput>();

            var flowBoundaryConfigurations = this.runConfiguration.FlowBoundaryConfigurations;
            foreach (var flowBoundaryConfig in flowBoundaryConfigurations)
            {
                // Catchment-derived inputs are produced for every flow configuration, with no
                // applicability check.
                inputs.AddRange(boundariesConditionsConverter.ConvertFlowCatchmentsToBoundariesInputs(new ConvertFlowBoundaryContext(flowBoundaryConfig, startInfo.StartTime, startInfo.EndTime, startInfo.InputTimeStep)));
            }

            // Only configurations that carry a conditional time series whose condition applies at
            // the time of forecast add time-series inputs. A configuration without one still
            // contributes its catchment inputs from the first loop.
            foreach (var flowBoundaryConfig in flowBoundaryConfigurations.Where(x => x.FlowBoundaryConditionalTimeSeries != null && AreTimeSeriesApplicables(x.FlowBoundaryConditionalTimeSeries.ConditionalTimeSeries)))
            {
                inputs.AddRange(boundariesConditionsConverter.ConvertFlowTimeSeriesToBoundariesInputs(new ConvertFlowBoundaryContext(flowBoundaryConfig, startInfo.StartTime, startInfo.EndTime, startInfo.InputTimeStep)));
            }

            return inputs;
        }

        public IEnumerable<HydraulicModelElementBoundariesInput> BuildLevelBoundariesConditions()
        {
            var inputs = new List<HydraulicModelElementBoundariesInput>();

            // The null-conditional access lets a configuration with no conditional time series
            // through, because AreTimeSeriesApplicables treats null as applicable.
            foreach (var levelBoundaryConfig in this.runConfiguration.LevelBoundaryConfigurations.Where(x => AreTimeSeriesApplicables(x.LevelBoundaryConditionalTimeSeries?.ConditionalTimeSeries)))
            {
                inputs.AddRange(boundariesConditionsConverter.ConvertLevelBoundaries(new ConvertLevelBoundaryContext(levelBoundaryConfig, startInfo.StartTime, startInfo.EndTime, startInfo.InputTimeStep)));
            }

            // Model-specific extra level inputs from the run service are appended after the
            // configured ones; unlike the converter calls, this call also receives the time of
            // forecast.
            inputs.AddRange(hydraulicModelRunService.GetAdditonalLevelBoundariesConditionsInput(context, runConfiguration, startInfo.StartTime, startInfo.EndTime, startInfo.TimeOfForecast, startInfo.InputTimeStep));

            return inputs;
        }

        private bool AreTimeSeriesApplicables(BoundaryConditionalTimeSeries condition)
        {
            // Null means unconditional and returns true; otherwise the condition decides for
            // startInfo.TimeOfForecast as it is at call time.
            return (condition == null) || ((condition != null) && (condition.IsApplicable(this.startInfo.TimeOfForecast)));
        }
    }
}
