/*
 * Sets out how hydraulic model entities are arranged in the configurator tree. Configure receives
 * the tree service and checks its argument. It then runs two call chains on the HydraulicModel
 * hierarchy: the first registers the child entity types, and the second groups four types under
 * folders with localized captions.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class HydraulicModelConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
    {
        public void Configure(IConfigurationTreeService treeService)
        {
            // Validates the service argument before either chain below uses it.
            ValidationHelper.IsNotNull(treeService);
            
            // Lists, in registration order, the entity types placed as children under
            // HydraulicModel. Each call's result carries the next AddChildInHierarchy call.
            treeService.HierarchyForType<HydraulicModel>()
                .AddChildInHierarchy(typeof(ModelControlRuleBase))
                .AddChildInHierarchy(typeof(RunConfiguration))
                .AddChildInHierarchy(typeof(ModelBranch))
                .AddChildInHierarchy(typeof(ModelPump))
                .AddChildInHierarchy(typeof(ModelValve))
                .AddChildInHierarchy(typeof(ModelWeir))
                .AddChildInHierarchy(typeof(ModelStorageTank))
                .AddChildInHierarchy(typeof(ModelBranch))
                .AddChildInHierarchy(typeof(RainBoundaryConfiguration))
                .AddChildInHierarchy(typeof(FlowBoundaryConfiguration))
                .AddChildInHierarchy(typeof(LevelBoundaryConfiguration))
                .AddChildInHierarchy(typeof(HydraulicModelMapViewConfiguration));
            
            // A second lookup of the same hierarchy adds folder nodes. Each caption is read from
            // HydraulicResourcesUI by the nameof of a resource property, so renaming that property
            // keeps the resource key in step.
            treeService.HierarchyForType<HydraulicModel>()
                .AddChildInHierarchyAsFolder<RainBoundaryConfiguration>(
                    LocalizableString.FromResource(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.BoundaryConditions)))
                .AddChildInHierarchyAsFolder<HydraulicModelMapViewConfiguration>(
                    LocalizableString.FromResource(typeof(HydraulicResourcesUI),
                        nameof(HydraulicResourcesUI.HydraulicModelMapViewConfiguration)))
                .AddChildInHierarchyAsFolder<ModelValveControlRule>(
                    LocalizableString.FromResource(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.LabelValveRegulator)))
                .AddChildInHierarchyAsFolder<ModelPumpControlRule>(
                    LocalizableString.FromResource(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.LabelPumpRegulator)));
        }
    }
}
