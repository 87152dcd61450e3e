/*
 * Base for nodes, links and catchments. It gives each one an Id and an extended-properties bag
 * that starts empty rather than null.
 */
namespace FendaVia.Influx.Model.Hydraulic
{
    public abstract class NetworkElement
    {
        public string Id { get; set; }
        
        public NetworkElementExtendedProperties ExtendedProperties { get; set; } = new NetworkElementExtendedProperties();
    }
}
