using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Convert EM2S model forcing config rule to I-RTC rule set.
/// </summary>
public class ModelControlRuleConverter : IModelControlRuleConverter
{
    /// <summary>
    /// Gets the data samples to be converted in I-RTC rules.
    /// </summary>
    public IList<DataSample<double>> GetDataSamples(
        DateTime start,
        DateTime end,
        ModelControlRuleBase controlRule,
        ModelForcingRuleBase forcingRuleInput)
    {
        // Missing samples and samples after the end are dropped before anything else.
        var forcingSamples = forcingRuleInput.Input
            .GetDataSamples(new ModelInputDataQuery(start, end))
            .Where(s => s.IsNotMissing() && s.Time <= end)
            .ToArray();
        // Only the latest sample before the start is kept, so the value in force at the start is
        // still known. The list is re-sorted because that sample is appended last.
        var samples = forcingSamples.Where(s => s.Time >= start).ToList();
        var timeRef = forcingSamples.LastOrDefault(s => s.Time < start);
        if (timeRef != null)
        {
            samples.Add(timeRef);
        }

        return samples.OrderBy(s => s.Time).ToArray();
    }
}
