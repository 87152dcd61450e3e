// Stand-in for the platform's asset synchronization contract (not run here: no asset provider exists in this stand-in).
namespace FendaVia.Influx.Configuration;

/// <summary>Context an asset connector hands to a synchronizing entity.</summary>
public class AssetConnectorContext
{
}

/// <summary>Outcome of an entity's synchronization with its asset provider.</summary>
public class AssetProviderSynchronizationResult
{
}

/// <summary>An entity that can synchronize itself from an asset provider.</summary>
public interface IAssetSynchronizationEntity
{
    Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context);
}
