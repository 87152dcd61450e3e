/*
 * Registers form layout metadata for the hydraulic model's configuration, equipment,
 * boundary-condition and map-display types with an IFormMetadataService. Configure checks the
 * service argument and then calls one private static helper per area in a fixed sequence. Each
 * helper gets a per-type builder through ForType and chains Show, Hide, grouping and array-display
 * calls on it. The helpers share no state beyond the service passed to them. Fields listed between
 * a BeginGroup and its matching EndGroup are placed in that named group.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// The class is excluded from coverage measurement; its body consists only of declarative
    /// registration calls.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HydraulicModelConfigurationFormBuilder : IFormMetadataBuilder
    {
        /// <summary>
        /// Entry point required by IFormMetadataBuilder. Each helper registers a disjoint set of
        /// types, so a new area can be added as another helper call.
        /// </summary>
        public void Configure(IFormMetadataService metadataService)
        {
            // IsNotNull runs before any helper touches the service. Its return value is discarded
            // because only the check matters here.
            _ = metadataService.IsNotNull();

            ConfigureModel(metadataService);
            ConfigureEquipments(metadataService);
            ConfigureForcingRules(metadataService);

            // Boundary conditions are registered per kind: rain, then flow, then level.
            ConfigureRainBoundaryConditions(metadataService);
            ConfigureFlowBoundaryConditions(metadataService);
            ConfigureLevelBoundaryConditions(metadataService);

            ConfigureEquipmentConstraints(metadataService);

            ConfigureDryWeatherInflowConfigurations(metadataService);

            ConfigureMapDisplay(metadataService);
        }

        /// <summary>
        /// Covers the model itself, its branches and its scalar data source. Branch inputs and
        /// branch outputs are kept in separate groups.
        /// </summary>
        private static void ConfigureModel(IFormMetadataService metadataService)
        {
            // SerializedModelStructure is hidden so the stored model structure stays out of the
            // form.
            metadataService.ForType<HydraulicModel>().Hide(e => e.SerializedModelStructure);

            // UseTableModeInArray(false, false) is used here and for three more array element
            // types below: the rain area mapping, the flow catchment mapping and the dry-weather
            // element configuration.
            metadataService.ForType<EquipmentConstraintHydraulicSingleElementRuleMapping>()
                .Show(e => e.ModelEntityIdentifier)
                .Show(e => e.PlantEntityMnemonic)
                .UseTableModeInArray(false, false);

            // Configured values go in the Parameters group, and the volume, level and flow time
            // series go in the Results group.
            metadataService.ForType<ModelBranch>()
                .BeginGroup(HydraulicResourcesUI.Parameters)
                    .Show(e => e.LinksConfiguration)
                    .Show(e => e.Equipments)
                    .Show(e => e.Annotations)
                    .Show(e => e.MaximumStorageVolume)
                .EndGroup()
                .BeginGroup(HydraulicResourcesUI.Results)
                    .Show(e => e.VolumeTimeSeries)
                    .Show(e => e.LevelTimeSeries)
                    .Show(e => e.FlowTimeSeries)
                .EndGroup();

            metadataService.ForType<HydraulicModelScalarDataSource>()
                .Show(e => e.Model)
                .Show(e => e.ModelIdentifier)
                .Show(e => e.ResultType)
                .Show(e => e.PollutantName);
        }

        /// <summary>
        /// Each equipment type gets its own registration. ModelEquipment contributes ExternalId
        /// under Parameters, and each subtype lists its own parameters and result time series.
        /// </summary>
        private static void ConfigureEquipments(IFormMetadataService metadataService)
        {
            metadataService.ForType<ModelEquipment>()
                .BeginGroup(HydraulicResourcesUI.Parameters)
                    .Show(e => e.ExternalId)
                .EndGroup();

            metadataService.ForType<ModelPump>()
                .BeginGroup(HydraulicResourcesUI.Results)
                    .Show(e => e.FlowTimeSeries)
                .EndGroup();

            metadataService.ForType<ModelValve>()
                .BeginGroup(HydraulicResourcesUI.Parameters)
                    .Show(e => e.Height)
                    .Show(e => e.Width)
                    .Show(e => e.Roof)
                    .Show(e => e.Invert)
                .EndGroup()
                .BeginGroup(HydraulicResourcesUI.Results)
                    .Show(e => e.FlowTimeSeries)
                    .Show(e => e.OpeningPercentageTimeSeries)
                .EndGroup();

            metadataService.ForType<ModelWeir>()
               .BeginGroup(HydraulicResourcesUI.Results)
                    .Show(e => e.FlowTimeSeries)
               .EndGroup();

            metadataService.ForType<ModelStorageTank>()
                .BeginGroup(HydraulicResourcesUI.Parameters)
                    .Show(e => e.InvertElevation)
                    .Show(e => e.RoofElevation)
                    .Show(e => e.GroundElevation)
                    .Show(e => e.MaxVolume)
                .EndGroup()
                .BeginGroup(HydraulicResourcesUI.Results)
                    .Show(e => e.WaterLevelTimeSeries)
                    .Show(e => e.VolumeTimeSeries)
                .EndGroup();
        }

        private static void ConfigureRainBoundaryConditions(IFormMetadataService metadataService)
        {
            // These groups pass false as the second BeginGroup argument, as do the boundary,
            // constraint and map groups further down. The model and equipment groups above use the
            // one-argument form.
            metadataService.ForType<RainBoundaryConfiguration>()
                .BeginGroup(HydraulicResourcesUI.RainfallAreasMapping, false)
                .Show(e => e.Areas)
                .Show(e => e.Mapping)
                .Show(e => e.Timeseries)
                .EndGroup();

            metadataService.ForType<RainBoundaryConfigurationArea>()
                .Show(e => e.Area);

            // This ForType call passes AllFieldsBehavior.Show, as the flow and level per-node time
            // series types do. Most other types use the parameterless ForType.
            metadataService.ForType<RainBoundaryConfigurationTimeSeries>(AllFieldsBehavior.Show)
                .Show(e => e.CatchmentId)
                    .Show(e => e.Inputs);

            metadataService.ForType<RainBoundaryConfigurationAreaMapping>()
                .Show(e => e.EntityAreaName)
                    .Show(e => e.CatchmentId)
                    .UseTableModeInArray(false, false);
        }

        private static void ConfigureFlowBoundaryConditions(IFormMetadataService metadataService)
        {
            // Configures the shared conditional time series shape, made of a condition value and
            // the time series it is tested against. The flow and level conditional types expose it
            // through ConditionalTimeSeries.
            metadataService.ForType<BoundaryConditionalTimeSeries>()
                .Show(e => e.ConditionValue)
                .Show(e => e.ConditionTimeSeries);

            metadataService.ForType<FlowBoundaryConditionalTimeSeries>()
                .Show(e => e.TimeSeriesCollection)
                .Show(e => e.ConditionalTimeSeries);

            // Time series inputs and catchment data are split into two groups. Catchments and
            // their Mapping sit together so they are edited side by side.
            metadataService.ForType<FlowBoundaryConfiguration>()
                .BeginGroup(HydraulicResourcesUI.TimeSeries, false)
                .Show(e => e.FlowBoundaryConditionalTimeSeries)
                .EndGroup()
                .BeginGroup(HydraulicResourcesUI.Catchments, false)
                .Show(e => e.Catchments)
                .Show(e => e.Mapping)
                .EndGroup();

            // Each catchment mapping row pairs an entity catchment name with a node id.
            metadataService.ForType<FlowBoundaryConfigurationCatchmentMapping>()
                .Show(e => e.EntityCatchmentName)
                    .Show(e => e.NodeId)
                    .UseTableModeInArray(false, false);

            metadataService.ForType<FlowBoundaryConfigurationTimeSeries>(AllFieldsBehavior.Show)
                .Show(e => e.NodeId)
                    .Show(e => e.Inputs);
        }

        /// <summary>
        /// Only the conditional time series and the per-node time series types are registered for
        /// level boundaries. Unlike rain and flow, no configuration-level grouping is set up here.
        /// </summary>
        private static void ConfigureLevelBoundaryConditions(IFormMetadataService metadataService)
        {
            metadataService.ForType<LevelBoundaryConditionalTimeSeries>()
                .Show(e => e.TimeSeriesCollection)
                .Show(e => e.ConditionalTimeSeries);

            metadataService.ForType<LevelBoundaryConfigurationTimeSeries>(AllFieldsBehavior.Show)
                .Show(e => e.NodeId)
                    .Show(e => e.Inputs);
        }

        /// <summary>
        /// Control rules show the hindcast and forecast forcing rules alongside a condition value
        /// and condition time series, which is the same condition pair used by
        /// BoundaryConditionalTimeSeries.
        /// </summary>
        private static void ConfigureForcingRules(IFormMetadataService metadataService)
        {
            metadataService.ForType<ModelControlRuleBase>()
                .Show(e => e.HindcastForcingRule)
                .Show(e => e.ForecastForcingRule)
                .Show(e => e.ConditionValue)

                .Show(e => e.ConditionTimeSeries);
        }

        private static void ConfigureEquipmentConstraints(IFormMetadataService metadataService)
        {
            // The pump-group and single-element rule mappings are placed in one
            // EquipmentConstraints group.
            metadataService.ForType<EquipmentConstraints>()
                .BeginGroup(HydraulicResourcesUI.EquipmentConstraints, false)
                .Show(e => e.EquipmentConstraintPumpGroupControlRulesMapping)
                .Show(e => e.EquipmentConstraintHydraulicSingleElementRulesMapping)
                .EndGroup();
        }

        private static void ConfigureDryWeatherInflowConfigurations(IFormMetadataService metadataService)
        {
            metadataService.ForType<DryWeatherInflowConfiguration>()
                .Show(e => e.DryWeatherInflowElementConfigurations);

            // Each element lists mnemonics together with default volumes and a maximum data age in
            // days. The time series fields for waste water and infiltration volumes are hidden, so
            // only their mnemonics and defaults are editable.
            metadataService.ForType<DryWeatherInflowElementConfiguration>()
                .Show(e => e.AreaName)
                .Show(e => e.WasteWaterVolumeMnemonic)
                .Show(e => e.DefaultWasteWaterVolume)
                .Show(e => e.InfiltrationWaterVolumeMnemonic)
                .Show(e => e.DefaultInfiltrationWaterVolume)
                .Show(e => e.MaximumAgeOfTheDataDays)
                .Hide(e => e.WasteWaterVolumeTimeSeries)
                .Hide(e => e.InfiltrationWaterVolumeTimeSeries)
                .UseTableModeInArray(false, false);
        }

        private static void ConfigureMapDisplay(IFormMetadataService metadataService)
        {
            // This is the top-level map view setting: a maximum query interval and the list of
            // per-series configurations registered below.
            metadataService.ForType<HydraulicModelMapViewConfiguration>()
                .Show(e => e.MaximumQueryInterval)
                .Show(e => e.TimeSeries);

            // Each map time series separates its data input (the series and sample type) from its
            // color-scale settings (scale, auto range, bounds and discrete flag).
            metadataService.ForType<HydraulicModelMapViewTimeSeriesConfiguration>()
               .BeginGroup(HydraulicResourcesUI.Input, false)
                .Show(e => e.TimeSeries)
                .Show(e => e.DataSamplesType)
               .EndGroup()
               .BeginGroup(HydraulicResourcesUI.ColorScale, false)
                .Show(e => e.ColorScale)
                .Show(e => e.AutoRange)
                .Show(e => e.Minimum)
                .Show(e => e.Maximum)
                .Show(e => e.DiscreteScale)
               .EndGroup();
        }
    }
}
