using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// PreviousRun is null when the model cold starts.
    /// </summary>
    public class HydraulicModelInitializationContext : HydraulicModelExecutionContext
    {
        #region Properties

        /// <summary>
        /// The last run of the model.
        /// </summary>
        public ModelExecution PreviousRun { get; set; }

        #endregion
    }
}
