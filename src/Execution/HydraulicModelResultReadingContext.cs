namespace FendaVia.Influx.Model.Hydraulic.Execution;

/// <summary>
/// Settings for reading one run's results, on top of the execution context.
/// </summary>
public class HydraulicModelResultReadingContext : HydraulicModelExecutionContext
{
    public string RunDirectory { get; set; }
    /// <summary>
    /// Indicate if the reading should stop when a model scalar series result is missing.
    /// If set to true, an exception is thrown. If false (default), the reading of the model continue and the missing series 
    /// is skipped.
    /// </summary>
    public bool AreModelSeriesCheckMandatoryForReading { get; set; }
}
