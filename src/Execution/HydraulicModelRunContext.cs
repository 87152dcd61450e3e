namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Context passed to Execute, holding the folder of the run.
    /// </summary>
    public class HydraulicModelRunContext : HydraulicModelExecutionContext
    {
        /// <summary>
        /// Directory for this run.
        /// </summary>
        public string RunDirectory { get; set; }
    }
}
