using FendaVia.Influx.Execution.TasksManagement;
using System;
using System.Runtime.Serialization;


namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// The namespace is part of the serialized contract; changing it breaks reading data already
    /// stored or sent.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
    public class HydraulicModelRunUserParameters : TaskUserParameters
    {
        /// <summary>
        /// Reference point that splits the run into the hindcast before it and the forecast after
        /// it.
        /// </summary>
        [DataMember]
        public DateTime TimeOfForecast { get; set; }

        /// <summary>
        /// Controls the hindcast time in minutes. This period is used for hindcasting (0 by default).
        /// </summary>
        [DataMember]
        public int HindcastMinutes { get; set; }

        /// <summary>
        /// Controls the forecast time in minutes. This period is used for forecasts.
        /// </summary>
        [DataMember]
        public int ForecastMinutes { get; set; }

        /// <summary>
        /// Controls whether or not the model should perform a cold start (by default, the model will perform a warm start).
        /// </summary>
        [DataMember]
        public bool ForceColdStart { get; set; }
    }
}
