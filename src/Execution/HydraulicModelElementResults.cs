/*
 * Holds one model element's time-value series for a single result type, keyed by external id; the
 * values list and pollutant name start empty and stay settable.
 */
using System;
using System.Collections.Generic;
using FendaVia.Influx;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelElementResults
    {
        public HydraulicModelElementResults(string externalId, HydraulicModelResultType type)
        {
            Values = new List<TimeValue<double>>();
            ExternalId = externalId;
            Type = type;
            PollutantName = string.Empty;
        }

        public string ExternalId { get; }
        public IList<TimeValue<double>> Values { get; set; }
        public HydraulicModelResultType Type { get; set; }

        public string PollutantName { get; set; }
    }
}
