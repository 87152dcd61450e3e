// Stand-in hydraulic engine: the engine's plug-in module, set up by the host beside HydraulicModule.
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.Module;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;

namespace HydraulicEngine;

/// <summary>Registers the engine's model types and its run service for <see cref="EngineHydraulicModel"/>.</summary>
[ModuleDependency(typeof(HydraulicModule))]
public class EngineModule : InfluxModule
{
    public override void Setup(ExecutionApplicationModuleSetup setup)
    {
        base.Setup(setup);
        setup.RegisterEntityStoreService<EngineRunService, EngineRunService>();
    }

    /// <summary>Needs HydraulicModule's Setup done: the run service factory is its service.</summary>
    public override void Starting(IExecutionApplicationModuleStartingContext context)
    {
        base.Starting(context);
        context.GetService<IHydraulicModelRunServiceFactory>()
            .Register(typeof(EngineHydraulicModel), context.GetService<EngineRunService>());
    }

    protected override void OnInitialize(RuntimeInitializationContext context)
    {
        base.OnInitialize(context);
        context.Features.Configurator(options =>
        {
            options.RegisterObject<EngineHydraulicModel>();
            options.RegisterObject<EngineBranch>();
            options.RegisterObject<EnginePump>();
            options.RegisterObject<EngineValve>();
            options.RegisterObject<EngineWeir>();
            options.RegisterObject<EngineStorageTank>();
        });
    }
}
