/*
 * Groups what is returned for one longitudinal profile result: an identifier and texts, the
 * profile itself, flow and speed as lists of point arrays, volume figures, and the unit symbols
 * shown with them. It only holds data and has no logic.
 */
using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class LongitudinalProfileResult
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        public List<LongitudinalProfileTimeline> Timeline { get; set; }
        
        public LongitudinalProfile LongitudinalProfile { get; set; }
        public List<LongitudinalProfilePoint[]> Flow { get; set; }
        public List<LongitudinalProfilePoint[]> Speed { get; set; }
        public ClientFormattedDoubleValue[] Volume { get; set; }
        public ClientFormattedDoubleValue[] VolumePercentage { get; set; }

        public string FlowQuantitySymbol { get; set; }
        public string SpeedQuantitySymbol { get; set; }
        public string WaterElevationQuantitySymbol { get; set; }
    }
}
