/*
 * Wires the hydraulic model module into the application through its lifecycle overrides. Setup
 * binds the hydraulic service interfaces to their implementations. Starting registers a scheduled
 * task for each enabled run configuration that has a model, then registers two configuration
 * export definitions. OnConfigureMvc exposes this assembly's controllers, and OnInitialize
 * registers configurator object types, the form and tree builders, an equipment constraint
 * extender and a control rule converter. Setup, Starting and OnInitialize call their base
 * implementation first, so the inherited setup runs before this module adds its own.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Configuration.Export;
using FendaVia.Influx.EquipmentConstraint;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic.Configuration.Export;
using FendaVia.Influx.Model.Hydraulic.Controllers;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.Module;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
///		The Model.Hydraulic module supports a run-time hydraulic model configuration.
/// </summary>
[ModuleDependency(typeof(InfluxCoreModule))]
[ExcludeFromCodeCoverage]
public class HydraulicModule : InfluxModule
{
    /// <summary>
    ///		Sets up this module.
    /// </summary>
    /// <param name="setup">The setup context.</param>
    public override void Setup(ExecutionApplicationModuleSetup setup)
    {
        // Runs the inherited module setup before this module adds its services.
        base.Setup(setup);
        
        // Each line binds an interface to its implementation through the entity-store registration
        // helper. The controller's ILongitudinalProfileService parameter matches the last
        // registration in this list.
        setup.RegisterEntityStoreService<IHydraulicResultConversionService, HydraulicResultConversionService>();
        setup.RegisterEntityStoreService<IHydraulicModelResultReader, HydraulicModelResultReader>();
        setup.RegisterEntityStoreService<IHydraulicModelPersistenceService, HydraulicModelPersistenceService>();       
        setup.RegisterEntityStoreService<IHydraulicModelRunServiceFactory, HydraulicModelRunServiceFactory>();
        setup.RegisterEntityStoreService<IHydraulicModelBoundariesConditionsConverter, HydraulicModelBoundariesConditionsConverter>();
        setup.RegisterEntityStoreService<IHydraulicModelRainBoundariesConditionsConverter, HydraulicModelRainBoundariesConditionsConverter>();
        setup.RegisterEntityStoreService<IControlRuleMergeService, ControlRuleMergeService>();
        setup.RegisterEntityStoreService<IEquipmentConstraintControlRuleConverterService, EquipmentConstraintControlRuleConverterService>();
        setup.RegisterEntityStoreService<IHydraulicModelControlRuleBuilder, HydraulicModelControlRuleBuilder>();
        setup.RegisterEntityStoreService<IThematicMapQueryDataService, ThematicMapQueryDataService>();
        setup.RegisterEntityStoreService<ILongitudinalProfileService, LongitudinalProfileService>();
    }

    /// <summary>
    /// Starts this module.
    /// </summary>
    /// <param name="context">The execution context.</param>
    public override void Starting(IExecutionApplicationModuleStartingContext context)
    {
        base.Starting(context);
        
        // Resolved once, before the loop, and reused for every task registered below.
        var taskRegistrationService = context.GetService<ITaskRegistrationService>();

        // Walks every stored run configuration, and only those that pass the check below get a
        // task.
        foreach (var runConfiguration in context.EntityStore.GetEntities<RunConfiguration>())
        {
            // The null-conditional makes a missing scheduler yield null, which is not equal to
            // true, so that configuration is skipped. For example, a null InfluxScheduler gives
            // null != true, which is true, so the loop continues. A configuration with no Model is
            // skipped as well.
            if (runConfiguration.InfluxScheduler?.Enable != true || runConfiguration.Model == null)
            {
                continue;
            }
                
            // Task options start from the scheduler settings. Overlapping runs of the same task
            // are forbidden, and periodic actions that were not executed are not skipped.
            var configuration = new TaskConfiguration(runConfiguration.InfluxScheduler)
            {
                RunImmediatelyAfterStartup = runConfiguration.RunImmediatelyAfterStartup,
                AllowConcurrentExecution = false,
                SkipNonExecutedPeriodicActions = false
            };

            // Registers the task that the run configuration creates, using the configuration's
            // Name as the task name.
            taskRegistrationService.RegisterTask(runConfiguration.Name, runConfiguration.CreateAssociatedTask(), configuration);
        }
        
        // Registers both export definitions, each keyed by its own FileName constant. Register's
        // return value carries the second, chained call.
        context.GetService<IConfigurationExportManager>()
            .Register(ControlRuleEquipmentConstraintExportDefinition.FileName,
                new ControlRuleEquipmentConstraintExportDefinition())
            .Register(HydraulicModelScalarDataSourceTimeSeriesConfigurationEntityExportDefinition.FileName,
                new HydraulicModelScalarDataSourceTimeSeriesConfigurationEntityExportDefinition());
        
        context.InjectWorksiteConfiguration();
    }

    /// <summary>
    ///     Configures the MVC builder.
    /// </summary>
    /// <param name="builder">MVC builder.</param>
    protected override void OnConfigureMvc(IMvcBuilder builder)
    {
        // Adds the assembly holding HydraulicModelController as an MVC application part, so that
        // controller's api/hydraulic routes are discovered.
        builder.AddApplicationPart(typeof(HydraulicModelController).Assembly);
    }
    
    /// <summary>
    ///     Initializes the module to support run-time configuration.
    /// </summary>
    /// <param name="context">The initialization context.</param>
    protected override void OnInitialize(RuntimeInitializationContext context)
    {
        // Runs the inherited initialization before the configurator options are set.
        base.OnInitialize(context);
        
        context.Features.Configurator(options =>
        {
            // Registers object entities found by scanning this assembly, before the explicit
            // registrations below.
            options.RegisterObjectEntitiesFromAssembly(GetType().Assembly);

            // Explicit registrations for the model elements, forcing rules, scalar data source and
            // equipment constraint mappings.
            options.RegisterObject<ModelBranch>();
            options.RegisterObject<ModelPump>();
            options.RegisterObject<ModelValve>();
            options.RegisterObject<ModelWeir>();
            options.RegisterObject<ModelStorageTank>();
            options.RegisterObject<FlowRegulationForcingRule>();
            options.RegisterObject<ModelRegulatorPid>();
            options.RegisterObject<OpeningPercentageForcingRule>();
            options.RegisterObject<AbsolutePositionForcingRule>();
            options.RegisterObject<StateSetPointForcingRule>();
            options.RegisterObject<WaterLevelRegulationForcingRule>();
            options.RegisterObject<HydraulicModelScalarDataSource>();
            options.RegisterObject<EquipmentConstraintHydraulicModelControlRuleMapping>();
            options.RegisterObject<EquipmentConstraintGateControlRuleMapping>();
            options.RegisterObject<EquipmentConstraintPumpControlRuleMapping>();
            options.RegisterObject<EquipmentConstraintPumpGroupControlRuleMapping>();
            options.RegisterObject<EquipmentConstraintPumpGroupElement>();
            options.RegisterObject<EquipmentConstraintSinglePumpControlRuleMapping>();
            
            // Model Forcing Rule Input
            options.RegisterObject<HydraulicModelMixedInput>();
            options.RegisterObject<ModelForcingRuleFixedValueInput>();
            options.RegisterObject<ModelForcingRuleMixedInput>();
            
            //Dry Weather Inflow Model Parmeters
            options.RegisterObject<DryWeatherInflowConfiguration>();
            options.RegisterObject<DryWeatherInflowElementConfiguration>();

            // Hooks in the form metadata builder and the tree builder. The tree builder's
            // Configure is what places these entity types under the HydraulicModel hierarchy.
            options.RegisterConfiguratorFormMetadataBuilder<HydraulicModelConfigurationFormBuilder>();
            options.RegisterConfiguratorTreeBuilder<HydraulicModelConfigurationTreeBuilder>();
        });        
        
        // Registered on the initialization context itself, outside the configurator options above.
        context.RegisterEquipmentConstraintExtender<PriorityEquipmentConstraintExtender>();
        
        // TryAddTransient adds the converter only when no IModelControlRuleConverter is registered
        // yet, so an earlier registration takes precedence. When it is added, each resolution
        // creates a new instance.
        context.Services.TryAddTransient<IModelControlRuleConverter, ModelControlRuleConverter>();
    }
}
