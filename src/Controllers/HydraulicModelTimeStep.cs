/*
 * A client data sample that stands for one time step of a hydraulic map result.
 */
namespace FendaVia.Influx.Model.Hydraulic.Controllers
  {
  using System;

  using Newtonsoft.Json;

  using FendaVia.Em2s;
  using FendaVia.Em2s.TimeSeries;
  using FendaVia.Influx.Client;


  public class HydraulicModelTimeStep : ClientDataSample {
    public HydraulicModelTimeStep(IDataSample dataSample) : base(dataSample) {
    }

    /// <summary>
    /// A bare time step with zero duration, marked valid, and stamped with the current UTC time in
    /// seconds.
    /// </summary>
    public HydraulicModelTimeStep(DateTime time) : base(time, TimeSpan.Zero, ClientDataSampleValidity.Valid, DateTimeHelper.UtcNowInSeconds) {
    }

    /// <summary>
    /// Marking this obsolete with error set to true makes any compiled call fail. Only
    /// reflection-based construction, such as a serializer, can reach it.
    /// </summary>
    [Obsolete("Require for serializer, do not use", true)]
    public HydraulicModelTimeStep() : base(DateTimeHelper.UtcNowInSeconds, TimeSpan.Zero, ClientDataSampleValidity.Valid, DateTimeHelper.UtcNowInSeconds) {
    }
  }
}
