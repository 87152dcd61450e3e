/*
 * Finds the upstream or downstream node id of a link among the given entities.
 */
using System.Collections.Generic;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic
{
    public interface IHydraulicModelNetworkElementResolver
    {
        string GetLinkUpstreamNodeId(string linkId, IEnumerable<IEntityBase> entities);

        string GetLinkDownstreamNodeId(string linkId, IEnumerable<IEntityBase> entities);
    }
}
