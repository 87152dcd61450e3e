/*
 * A network node with its type, ground elevation and location; links refer to it by its Id.
 */
namespace FendaVia.Influx.Model.Hydraulic
{
    public class Node : NetworkElement
    {
        public NodeType Type { get; set; }
        
        public double GroundElevation { get; set; }
        
        public Location Location { get; set; }
    }
}
