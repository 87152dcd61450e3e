using System;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Class with the inputs needed by the run model intialization operation.
    /// </summary>
    public class HydraulicModelRunStartInfo
    {
        /// <summary>
        /// Name of the run; if the value is null or empty, a name will be automatically generated.
        /// </summary>
        public string RunDirectory { get; set; }

        /// <summary>
        /// True when the execution is launched manually by a user; false when it's executed by a task execution machine.
        /// </summary>
        public bool IsManualExecution { get; set; }

        /// <summary>
        /// Force hotstart cold_start
        /// </summary>
        public bool ForceColdStart { get; set; }

        /// <summary>
        /// Time of forecast to use for running a model, jobs use system time, simulation use time of forecast
        /// </summary>
        public virtual DateTime TimeOfForecast { get; set; }

        /// <summary>
        /// End of the model simulation : from the time of forecast to time of forecast + forecast period.
        /// </summary>
        public virtual DateTime EndTime => TimeOfForecast.Add(Forecast);

        /// <summary>
        /// Start of the model simulation : from the time of forecast to time of forecast - hindcast period.
        /// </summary>
        public virtual DateTime StartTime => TimeOfForecast.Add(-Hindcast);

        /// <summary>
        /// Duration of the hindcast period.
        /// </summary>
        public TimeSpan Hindcast { get; set; }

        /// <summary>
        /// Duration of the forecast period.
        /// </summary>
        public TimeSpan Forecast { get; set; }

        /// <summary>
        /// Step used to sample every rain, flow and level boundary input.
        /// </summary>
        public TimeSpan InputTimeStep { get; set; }
    }
}
