/*
 * Base for model-specific run services. The abstract members cover start-info creation,
 * initialization, input set-up, execution, result reading and the lookup of a previous successful
 * execution within a time window, while SaveResults provides a shared default for persisting
 * results. HotstartService calls GetLastRunSuccessfulExecution, and the boundaries builder calls
 * GetAdditonalLevelBoundariesConditionsInput.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{

    public abstract class HydraulicModelRunService : IHydraulicModelRunService
    {
        public abstract HydraulicModelRunUserParameters GetUserRunDefaultOptions(RunConfiguration runConfiguration);

        public abstract HydraulicModelRunStartInfo CreateRunStartInfo(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration);

        public abstract HydraulicModelRunStartInfo CreateOfflineRunStartInfo(DateTime timeOfForecast, TimeSpan hindcast, TimeSpan forecast, RunConfiguration runConfiguration);

        public abstract ModelExecution Initialize(HydraulicModelInitializationContext context);

        public abstract void SetUpInputs(HydraulicModelSetUpContext context);

        public abstract string Execute(HydraulicModelRunContext context, ModelExecution modelExecution);

        public abstract IEnumerable<HydraulicModelElementResults> ReadResults(RunConfiguration runConfiguration, HydraulicReadResultQuery query);
        public abstract IEnumerable<TimeSeriesTimeValues<TableField>> GetExtraTimeSeriesTimeValues(IHydraulicResultConversionService resultConversionService, HydraulicModel model, ILookup<HydraulicModelResultType, HydraulicModelElementResults> values);
        public abstract IEnumerable<HydraulicReadResultElement> GetExtraQueriedElement(HydraulicModel model);
        /// <summary>
        /// HotstartService passes StartTime as both bounds for manual runs, and StartTime minus the
        /// initialization duration up to TimeOfForecast for other runs.
        /// </summary>
        public abstract ModelExecution GetLastRunSuccessfulExecution(IModelExecutionRepository modelExecutionRepository, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, DateTime startTime, DateTime endTime);

        public abstract IEnumerable<HydraulicModelElementBoundariesInput> GetAdditonalLevelBoundariesConditionsInput(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration, DateTime start, DateTime end, DateTime timeOfForecast, TimeSpan timeStep);

        [ExcludeFromCodeCoverage]
        public virtual void SaveResults(HydraulicModelSaveContext context)
        {
            // The persistence service is resolved from the task context's provider on every call.
            var modelPersistenceService = context.TaskExecutionContext.ServiceProvider.GetService<IHydraulicModelPersistenceService>();

            // Only the scalar and key-value time series from Results are persisted, stamped with
            // the task's current time, the run's time of forecast and the model name.
            var modelResult = new HydraulicRunPersistenceQuery()
            {
                CurrentTime = context.TaskExecutionContext.CurrentTime,
                TimeOfForecast = context.RunStartInfo.TimeOfForecast,
                ModelName = context.Model.Name,
                ScalarTimeSeriesTimeValues = context.Results.ScalarTimeSeriesTimeValues,
                KeyValueTimeSeriesTimeValues = context.Results.KeyValueTimeSeriesTimeValues
            };

            // Blocks until the asynchronous save completes; an exception from the save surfaces
            // here, and the progress updates below are then skipped.
            modelPersistenceService.SaveTimeSeriesDataSamplesAsync(modelResult, context.CancellationToken).GetAwaiter().GetResult();

            // Progress is reported as ended only after the save has returned.
            context.Progress.SubTasks.Clear();
            context.Progress.ReportEnd();

        }
    }
}
