using FendaVia.Influx.Execution;
using System.Linq;
using System.Threading.Tasks;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Hotstart lookup for offline runs: the search window is the hindcast given in the start info,
    /// not the initialization set in the run configuration.
    /// </summary>
    internal class HotstartOfflineService : HotstartService
    {

        /// <summary>
        /// Service used to manage model hotstart
        /// </summary>
        /// <param name="runService"></param>
        public HotstartOfflineService(IHydraulicModelRunService runService) : base(runService)
        {
        }

        /// <summary>
        /// Get the previous valid model execution.
        /// A valid model execution is an execution which succeeded with a valid run number available from the modelExecutionRepository and from its model execution folder
        /// It uses the hindcast duration of the start information to found the execution.
        /// </summary>
        /// <param name="context">Context from which you can get the service used during task execution or testing</param>
        /// <param name="startInfo">Start information of this execution</param>
        /// <param name="runConfiguration">runConfiguration used for this execution</param>
        /// <returns>The previous valid execution</returns>
        public override ModelExecution GetPreviousRun(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration)
        {
            // A startup task always cold starts, even when ForceColdStart is false and an earlier
            // run exists.
            if (context.IsStartupTask) // Cold start in case of Startup Task (no initialization and hotstart)
            {
                return null;
            }

            //For an offline run, the hindcast duration of the start information is used directly to found the execution.
            var initializationTime = startInfo.Hindcast;
            // The base lookup can overwrite startInfo.Hindcast, so the window used here is read
            // before that happens.
            return GetPreviousRun(context, startInfo, runConfiguration, initializationTime);
        }

    }
}
