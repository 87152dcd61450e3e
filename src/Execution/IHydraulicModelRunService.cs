/*
 * Model-specific operations behind a hydraulic run. They cover building start info, initializing a
 * ModelExecution, setting up inputs, executing, reading and saving results, and adding extra
 * series, queried elements and level boundaries. Implementations are registered per model type
 * through IHydraulicModelRunServiceFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicModelRunService
    {
        HydraulicModelRunUserParameters GetUserRunDefaultOptions(RunConfiguration runConfiguration);

        HydraulicModelRunStartInfo CreateRunStartInfo(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration);

        /// <summary>
        /// Offline variant: it takes an explicit forecast time and hindcast and forecast spans
        /// instead of a task context.
        /// </summary>
        HydraulicModelRunStartInfo CreateOfflineRunStartInfo(DateTime timeOfForecast, TimeSpan hindcast, TimeSpan forecast, RunConfiguration runConfiguration);

        ModelExecution Initialize(HydraulicModelInitializationContext context);

        void SetUpInputs(HydraulicModelSetUpContext context);

        /// <summary>
        /// Takes the ModelExecution that Initialize returns.
        /// </summary>
        string Execute(HydraulicModelRunContext context, ModelExecution modelExecution);

        IEnumerable<HydraulicModelElementResults> ReadResults(RunConfiguration runConfiguration, HydraulicReadResultQuery query);

        void SaveResults(HydraulicModelSaveContext context);

        /// <summary>
        /// Receives results grouped by result type through an ILookup, so a type with no results
        /// yields an empty group, not a missing key.
        /// </summary>
        IEnumerable<TimeSeriesTimeValues<Em2s.TimeSeries.TableField>> GetExtraTimeSeriesTimeValues(IHydraulicResultConversionService resultConversionService, HydraulicModel model, ILookup<HydraulicModelResultType, HydraulicModelElementResults> values);

        IEnumerable<HydraulicReadResultElement> GetExtraQueriedElement(HydraulicModel model);

        /// <summary>
        /// Searches the repository within the given start and end window.
        /// </summary>
        ModelExecution GetLastRunSuccessfulExecution(IModelExecutionRepository modelExecutionRepository, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, DateTime startTime, DateTime endTime);

        IEnumerable<HydraulicModelElementBoundariesInput> GetAdditonalLevelBoundariesConditionsInput(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration, DateTime start, DateTime end, DateTime timeOfForecast, TimeSpan timeStep);
    }
}
