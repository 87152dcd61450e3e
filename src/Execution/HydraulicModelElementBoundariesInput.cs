/*
 * Carries boundary values for one model element: its id, the id of the originating configuration,
 * a list of time/value pairs and a string dictionary. Both constructors start with empty Values
 * and Data. The sample constructor copies each sample's time and value in array order and keeps no
 * other sample fields.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution;

using System;
using System.Collections.Generic;

using TimeSeries;

public class HydraulicModelElementBoundariesInput
{
    public HydraulicModelElementBoundariesInput(string elementId)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(elementId);

        ModelElementId = elementId;
        Values = new List<TimeValue<double>>();
        Data = new Dictionary<string, string>();
    }

    /// <summary>
    /// An empty samples array leaves Values empty, and a null array makes the foreach throw
    /// NullReferenceException.
    /// </summary>
    public HydraulicModelElementBoundariesInput(string elementId, Guid configurationId, DataSample<double>[] samples)
        : this(elementId)
    {
        ConfigurationId = configurationId;

        foreach (DataSample<double> sample in samples)
        {
            Values.Add(TimeValue<double>.Create(sample.Time, sample.Value));
        }
    }

    public string ModelElementId { get; set; }

    public Guid ConfigurationId { get; private set; }

    public IList<TimeValue<double>> Values { get; set; }

    public IDictionary<string, string> Data { get; set; }
}
