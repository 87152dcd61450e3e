/*
 * Marks a control rule that targets a single node by id.
 */
namespace FendaVia.Influx.Model.Hydraulic
{
    public interface INodeControlRule
    {
        string NodeId { get; }
    }
}
