/*
 * Runs a hydraulic model, either as a scheduled task or as one offline simulation step. Both entry
 * points build run start info and a hotstart service, then call ExecuteRun. ExecuteRun runs four
 * phases in order: initialization with input setup, model execution, result reading and result
 * saving. Each phase has its own performance time series scope and progress subtask. Once
 * initialization has produced an execution record, the record is marked as succeeded or failed and
 * saved, even when an exception propagates. The run service is fetched again from the run
 * configuration's factory, keyed by model type, at each GetRunService call.
 */
using System;
using FendaVia.Em2s;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.OfflineSimulation;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelTask : ITaskWithRunConfiguration, IOfflineSimulationTask
    {
        /// <summary>
        /// Same identifier is passed to each of the four performance scopes.
        /// </summary>
        private const string PerformanceLogId = "Hydraulic model run";
        private static readonly System.Diagnostics.TraceSource TraceSource = Consts.CreateTraceSource();

        public HydraulicModelTask(RunConfiguration runConfiguration)
        {
            // Only the configuration itself is checked here; a null Model is rejected later in
            // ExecuteRun.
            ValidationHelper.IsNotNull(runConfiguration);

            this.runConfiguration = runConfiguration;
        }

        public RunConfigurationBase RunConfiguration
        {
            get => runConfiguration;
        }

        /// <summary>
        /// Start info and the hotstart service are created before the helper call, so failures
        /// there happen outside the wrapper that saves execution and fault time series.
        /// </summary>
        public virtual void Execute(IInfluxTaskExecutionContext context)
        {
            ValidationHelper.IsNotNull(context);

            // ExecuteRun and PrepareSetUpContext call GetRunService again, so the factory is
            // queried several times per run.
            var runService = GetRunService();
            var startInfo = runService.CreateRunStartInfo(context, runConfiguration);
            var hotstartService = new HotstartService(runService);
            TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(runConfiguration.Model, context,
                _ => ExecuteRun(context, startInfo, hotstartService));
        }

        public TaskUserParameters GetUserRunDefaultOptions()
        {
            return GetRunService().GetUserRunDefaultOptions(runConfiguration);
        }

        /// <summary>
        /// In single-step mode the run ends at context.EndTime, covers everything since
        /// InitializationStartTime, and has zero forecast. Otherwise the current time is rounded to
        /// the scheduler period. A startup task then covers from InitializationStartTime to that
        /// rounded time, for example 08:00 to 10:00 gives 2 h, while later steps cover one
        /// TimeStep. The forecast length comes from the configuration for that rounded time.
        /// </summary>
        public void ExecuteOffline(IOfflineSimulationExecutionContext context)
        {
            var runService = GetRunService();
            var hotstartService = new HotstartOfflineService(runService);
            var duration = context.EndTime - context.InitializationStartTime;
            DateTime currentTime = context.EndTime;
            TimeSpan forecast = TimeSpan.Zero;
            if (!context.SingleStepMode)
            {
                currentTime = context.CurrentTime.RoundDate(runConfiguration.InfluxScheduler.Period.TimeSpan);
                duration = context.IsStartupTask ? currentTime - context.InitializationStartTime : context.TimeStep;
                forecast = runConfiguration.Forecast.GetForecast(currentTime);
            }

            HydraulicModelRunStartInfo startInfo = runService.CreateOfflineRunStartInfo(currentTime, duration,
                forecast, runConfiguration);
            
            // The offline path calls ExecuteRun directly, without the execution/fault time series
            // wrapper used by Execute.
            ExecuteRun(context, startInfo, hotstartService);
        }

        protected void ExecuteRun(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo,
            IHotstartService hotstartService)
        {
            ValidationHelper.IsNotNull(context);

            // Stays null until Initialize returns and the cast succeeds. The catch and finally
            // blocks use that to decide whether there is a record to end and save.
            HydraulicModelExecution<HydraulicModel> execution = null;
            try
            {
                var model = runConfiguration.Model;
                if (model == null)
                {
                    throw new InvalidOperationException("Invalid run configuration: model cannot be null");
                }

                // Subtask weights add up to 100: 10 + 15 + 60 + 10 + 5.
                var initProgress = context.Progress.CreateSubTask(HydraulicResourcesUI.Initialization, 10);
                var setupRunProgress = context.Progress.CreateSubTask(HydraulicResourcesUI.HydraulicRunSetUp, 15);
                var executionProgress = context.Progress.CreateSubTask(HydraulicResourcesUI.Execute, 60);
                var readResultProgress = context.Progress.CreateSubTask(HydraulicResourcesUI.ResultReading, 10);
                var saveResultProgress = context.Progress.CreateSubTask(HydraulicResourcesUI.Saving, 5);

                var service = GetRunService();
                HydraulicModelRunResult result;
                // This first scope times the hotstart lookup, initialization and input setup
                // together. SaveExecutionTime is only reached when they all finish without an
                // exception.
                using (var scope = new PerformanceTimeSeriesScope(model.PerformanceSetupInputsTimeSeries,
                           PerformanceLogId))
                {
                    TraceSource.TraceInformation(
                        $"Starting Hydraulic model run '{model.Name}', Time of forecast={startInfo.TimeOfForecast}, Hindcast={startInfo.Hindcast.TotalHours}h, Forecast={startInfo.Forecast.TotalHours}h");
                    context.Progress.ReportOperation(
                        $"Time of forecast={startInfo.TimeOfForecast}, Hindcast={startInfo.Hindcast.TotalHours}h, Forecast={startInfo.Forecast.TotalHours}h");
                    // Checked before the hotstart lookup and initialization, so a cancelled task
                    // creates no execution record.
                    context.CancellationToken.ThrowIfCancellationRequested();

                    var previousRun = hotstartService.GetPreviousRun(context, startInfo, runConfiguration);
                    var initContext = PrepareInitContext(context, startInfo, initProgress, previousRun);
                    // The service returns a more general execution type. Any other execution type
                    // fails here, before setup starts.
                    execution = (HydraulicModelExecution<HydraulicModel>)service.Initialize(initContext);
                    // The run and save contexts read the run directory from startInfo, so it must
                    // be copied there before those contexts are prepared.
                    startInfo.RunDirectory = execution.RunDirectory;
                    var setupContext = PrepareSetUpContext(context, startInfo, execution, previousRun, setupRunProgress);
                    // PrepareSetUpContext does not set RunConfiguration, so it is assigned here
                    // before SetUpInputs.
                    setupContext.RunConfiguration = runConfiguration;
                    service.SetUpInputs(setupContext);
                    scope.SaveExecutionTime();
                }

                using (var scope = new PerformanceTimeSeriesScope(model.PerformanceExecuteModelTimeSeries,
                           PerformanceLogId))
                {
                    var runContext = PrepareRunContext(context, startInfo, runConfiguration, executionProgress);
                    service.Execute(runContext, execution);
                    scope.SaveExecutionTime();
                }

                using (var scope = new PerformanceTimeSeriesScope(model.PerformanceReadResultsTimeSeries,
                           PerformanceLogId))
                {
                    // The reading context gets the execution's run directory directly, and the
                    // reader gets the run service so it can work with the model type.
                    var resultReader = context.ServiceProvider.GetService<IHydraulicModelResultReader>();
                    var readContext = PrepareReadingContext(context, startInfo, runConfiguration, execution.RunDirectory, readResultProgress);
                    result = resultReader.Read(service, readContext, context.CancellationToken);
                    scope.SaveExecutionTime();
                }

                using (var scope = new PerformanceTimeSeriesScope(model.PerformanceSaveResultsTimeSeries,
                           PerformanceLogId))
                {
                    var saveContext = PrepareSaveContext(context, startInfo, runConfiguration, result, model,
                        saveResultProgress);
                    service.SaveResults(saveContext);
                    scope.SaveExecutionTime();
                }

                TraceSource.TraceInformation("End of Hydraulic model run '" + model.Name + "'");
                // Success is recorded only after all four phases complete.
                execution.ExecutionEnd(true);
            }
            catch (Exception ex)
            {
                // The full exception text is logged and stored on the record, which is marked
                // failed. The bare throw then rethrows with the original stack trace.
                TraceSource.TraceError(ex.ToString());
                if (execution != null)
                {
                    execution.Errors = ex.ToString();
                    execution.ExecutionEnd(false);
                }

                throw;
            }
            finally
            {
                // Runs on both success and failure. If Initialize threw or returned another
                // execution type, nothing is saved.
                if (execution != null)
                {
                    context.ModelExecutionRepository.Save(execution);
                }
            }

            // Cancellation is checked once more after the record is saved, so a late cancellation
            // still reaches the caller even though the run was recorded as successful.
            context.CancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Virtual, so a derived task can supply a different reading context. The run directory
        /// must be non-blank, which holds once Initialize has set it.
        /// </summary>
        protected virtual HydraulicModelResultReadingContext PrepareReadingContext(
            IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo,
            RunConfiguration runConfiguration, string runDirectory, TaskProgress progress)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(startInfo);
            ValidationHelper.IsNotNull(runConfiguration);
            ValidationHelper.IsNotNullOrWhiteSpace(runDirectory);
            ValidationHelper.IsNotNull(progress);

            return new HydraulicModelResultReadingContext()
            {
                RunStartInfo = startInfo,
                TaskExecutionContext = context,
                Progress = progress,
                RunDirectory = runDirectory,
                RunConfiguration = runConfiguration
            };
        }

        private HydraulicModelInitializationContext PrepareInitContext(IInfluxTaskExecutionContext context,
            HydraulicModelRunStartInfo startInfo, TaskProgress progress, ModelExecution previousRun)
        {
            return new HydraulicModelInitializationContext
            {
                RunStartInfo = startInfo,
                TaskExecutionContext = context,
                Progress = progress,
                RunConfiguration = runConfiguration,
                PreviousRun = previousRun
            };
        }

        /// <summary>
        /// All inputs are built here, in initializer order: control rules, rain boundaries, flow
        /// boundaries, then level boundaries. The control rule builder is resolved from the service
        /// provider, not created directly.
        /// </summary>
        private HydraulicModelSetUpContext
            PrepareSetUpContext(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo,
                ModelExecution execution, ModelExecution previousRun, TaskProgress progress)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(startInfo);
            ValidationHelper.IsNotNull(execution);
            ValidationHelper.IsNotNull(progress);

            var runService = GetRunService();
            var boundaryBuilder = new HydraulicBoundariesConditionsBuilder(runConfiguration, context, startInfo, runService);
            var rainBoundariesBuilder = new HydraulicRainBoundariesBuilder(runConfiguration, context, startInfo);
            var controlRuleBuilder = context.ServiceProvider.GetService<IHydraulicModelControlRuleBuilder>();

            return new HydraulicModelSetUpContext
            {
                EntityStore = context.EntityStore,
                RunStartInfo = startInfo,
                ModelExecution = execution,
                PreviousRun = previousRun,
                Progress = progress,
                CancellationToken = context.CancellationToken,
                ControlRules = controlRuleBuilder.BuildControlRules(context, startInfo, runConfiguration),
                RainBoundaries = rainBoundariesBuilder.BuildRainBoundariesConditions(),
                FlowBoundaries = boundaryBuilder.BuildFlowBoundariesConditions(),
                LevelBoundaries = boundaryBuilder.BuildLevelBoundariesConditions()
            };
        }

        /// <summary>
        /// Relies on startInfo.RunDirectory having been set from the execution after Initialize.
        /// </summary>
        private HydraulicModelRunContext PrepareRunContext(IInfluxTaskExecutionContext context,
            HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, TaskProgress progress)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(startInfo);
            ValidationHelper.IsNotNull(runConfiguration);
            ValidationHelper.IsNotNull(progress);

            return new HydraulicModelRunContext()
            {
                RunStartInfo = startInfo,
                TaskExecutionContext = context,
                Progress = progress,
                RunDirectory = startInfo.RunDirectory,
                RunConfiguration = runConfiguration
            };
        }

        /// <summary>
        /// Progress and results are not validated here; the context carries the service provider
        /// and cancellation token so saving can resolve services and stop early.
        /// </summary>
        private HydraulicModelSaveContext PrepareSaveContext(IInfluxTaskExecutionContext context,
            HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration,
            HydraulicModelRunResult results, HydraulicModel model, TaskProgress progress)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(startInfo);
            ValidationHelper.IsNotNull(runConfiguration);

            return new HydraulicModelSaveContext()
            {
                RunStartInfo = startInfo,
                TaskExecutionContext = context,
                Progress = progress,
                RunDirectory = startInfo.RunDirectory,
                RunConfiguration = runConfiguration,
                Results = results,
                Model = model,
                ServiceProvider = context.ServiceProvider,
                CancellationToken = context.CancellationToken
            };
        }

        /// <summary>
        /// The factory is keyed by the model's runtime type; when Model is null, a null type is
        /// passed.
        /// </summary>
        protected IHydraulicModelRunService GetRunService()
        {
            return runConfiguration
                .GetService<IHydraulicModelRunServiceFactory>()
                .Get(runConfiguration.Model?.GetType());
        }

        /// <summary>
        /// Set only in the constructor and shared by every method. Methods taking a
        /// runConfiguration parameter shadow it, and their callers here always pass this field.
        /// </summary>
        protected readonly RunConfiguration runConfiguration;
    }
}
