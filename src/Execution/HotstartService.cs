using System;
using System.IO;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Picks the earlier successful execution to warm-start from and changes startInfo.Hindcast to
    /// fit it.
    /// </summary>
    internal class HotstartService : IHotstartService
    {
        private readonly IHydraulicModelRunService runService;

        /// <summary>
        /// Service used to manage model hotstart
        /// </summary>
        /// <param name="runService"></param>
        public HotstartService(IHydraulicModelRunService runService)
        {
            this.runService = runService;
        }

        /// <summary>
        /// Get the previous valid model execution.
        /// A valid model execution is an execution which succeeded with a valid run number available from the modelExecutionRepository and from its model execution folder
        /// It uses the initialization duration defined into the run configuration to found the execution.
        /// </summary>
        /// <param name="context">Context from which you can get the service used during task execution or testing</param>
        /// <param name="startInfo">Start information of this execution</param>
        /// <param name="runConfiguration">runConfiguration used for this execution</param>
        /// <returns>The previous valid execution</returns>
        public virtual ModelExecution GetPreviousRun(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration)
        {
            // Scheduled runs search back by the initialization duration from the run
            // configuration.
            var initializationTime = runConfiguration.Initialization;
            return GetPreviousRun(context, startInfo, runConfiguration, initializationTime);
        }

        /// <summary>
        /// Get the previous valid model execution.
        /// A valid model execution is an execution which succeeded with a valid run number available from the modelExecutionRepository and the model execution folder
        /// It uses the given initialization duration to found the execution.
        /// </summary>
        /// <param name="context">Context from which you can get the service used during task execution or testing</param>
        /// <param name="startInfo">Start information of this execution</param>
        /// <param name="runConfiguration">runConfiguration used for this execution</param>
        /// <param name="initializationTime">Duration searched back from the start time</param>
        /// <returns>The previous valid execution</returns>
        protected ModelExecution GetPreviousRun(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, TimeSpan initializationTime)
        {
            ModelExecution lastRun = null;

            if (startInfo.ForceColdStart) // Cold start if parameter ForceColdStart is true
            {
                return lastRun;
            }
 
            if (startInfo.IsManualExecution) // Look on last job to check only the last execution for manual execution
            {
                // A manual run only takes an execution that falls exactly at its own start time.
                lastRun = runService.GetLastRunSuccessfulExecution(context.ModelExecutionRepository, startInfo, runConfiguration, startInfo.StartTime, startInfo.StartTime);
                // A repository entry whose run folder was deleted cannot be hotstarted from, so it
                // counts as not found.
                if ((lastRun != null) && (!FolderExists(lastRun.RunDirectory)))
                {
                    lastRun = null;
                }
            }
            else //Scheduled and Operationnal Job use hindcast to return last execution
            {
                // The window runs from StartTime minus initialization up to the time of forecast.
                lastRun = runService.GetLastRunSuccessfulExecution(context.ModelExecutionRepository, startInfo, runConfiguration, startInfo.StartTime - initializationTime, startInfo.TimeOfForecast);

                if ((lastRun != null) && (!FolderExists(lastRun.RunDirectory)))
                {
                    lastRun = null;
                }

                // Shrink the hindcast window to initialization length if not found until first date
                if (lastRun == null)
                {
                    // With no run found the hindcast is shrunk to the initialization length, so
                    // the simulation starts this far back and runs cold.
                    startInfo.Hindcast = initializationTime;
                }
            }

            if (lastRun != null)
            {
                // Adjust hindcast with results found
                startInfo.Hindcast = (startInfo.TimeOfForecast - lastRun.ForecastTime) + runConfiguration.Hindcast - runConfiguration.HotstartSaveOffset;
                // A zero or negative hindcast would put StartTime at or after the time of
                // forecast.
                if (startInfo.Hindcast <= TimeSpan.Zero)
                    throw new InvalidOperationException("Invalid Hindcast : hindcast cannot be inferior or equal to 0.");
            }

            return lastRun;
        }
        private bool FolderExists(string path)
        {
            var dirInfo = new DirectoryInfo(path);
            return dirInfo.Exists;
        }
    }
}
