// Stand-in for the platform's map projection entity (referenced by models).
namespace FendaVia.Influx.Spatial;

using FendaVia.Em2s;

public class ProjectionSystem : EntityBase
{
}
