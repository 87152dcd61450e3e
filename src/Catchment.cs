/*
 * Network element described by an ordered list of locations held in Polygon.
 */
using System.Collections.Generic;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class Catchment : NetworkElement
    {
        public List<Location> Polygon { get; set; }
    }
}
