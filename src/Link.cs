/*
 * A network segment that joins an upstream node to a downstream node, with its length, inverts,
 * roofs and volume. The end ids are what gets persisted, and the Node references are filled in
 * from those ids when the model structure loads.
 */
namespace FendaVia.Influx.Model.Hydraulic
{
    public class Link : NetworkElement
    {
        public LinkType Type { get; set; }
        
        public string UpstreamNodeId { get; set; }
        
        public string DownstreamNodeId { get; set; }
        
        /// <summary>
        /// Filled from UpstreamNodeId on deserialization, and stays null if that id names no node.
        /// </summary>
        public Node UpstreamNode { get; set; }
        
        public Node DownstreamNode { get; set; }
        
        public double Length { get; set; }
        
        public double UpstreamInvert { get; set; }
        
        public double DownstreamInvert { get; set; }
        
        public double UpstreamRoof { get; set; }
        
        public double DownstreamRoof { get; set; }
        
        public double Volume { get; set; }
        
        /// <summary>
        /// True only for the Weir, Valve and Pump types; every other LinkType gives false.
        /// </summary>
        public bool IsEquipment => Type is LinkType.Weir or LinkType.Valve or LinkType.Pump;
    }
}
