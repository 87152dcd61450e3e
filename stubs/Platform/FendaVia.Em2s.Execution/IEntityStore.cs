// Stand-in for the platform's read access to configuration entities by id (web controllers).
namespace FendaVia.Em2s.Execution;

public interface IEntityStore
{
    T GetEntity<T>(Guid id);
}
