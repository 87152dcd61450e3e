// Stand-in hydraulic engine: the concrete model classes of the engine (the module's model and equipment types are abstract).
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Model.Hydraulic;

namespace HydraulicEngine;

/// <summary>A hydraulic model run by the stand-in engine.</summary>
public class EngineHydraulicModel : HydraulicModel
{
    /// <summary>No asset provider exists here: nothing to synchronize.</summary>
    public override Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context) =>
        Task.FromResult(new AssetProviderSynchronizationResult());
}

public class EngineBranch : ModelBranch
{
}

public class EnginePump : ModelPump
{
}

public class EngineValve : ModelValve
{
}

public class EngineWeir : ModelWeir
{
}

public class EngineStorageTank : ModelStorageTank
{
}
