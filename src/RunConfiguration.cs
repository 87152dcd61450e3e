/*
 * Persisted run configuration for a hydraulic model. The constructor sets the defaults: a 5-minute
 * scheduler period, 6 h initialization, 10 min hindcast, 5 min timeout and 2 days of run history.
 * It also creates empty entity collections for control rule groups, rain, flow and level
 * boundaries, and equipment constraints. Each collection is serialized through a private
 * EntityCollection property and exposed as the live list from its Collection. Online and offline
 * task creation both return a HydraulicModelTask built on this configuration. Output series come
 * from the parent model, and validation requires history >= initialization >= hindcast.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Model.Hydraulic.Execution;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.RunConfiguration))]
public class RunConfiguration : RunConfigurationBase
{
    public RunConfiguration()
    {
        // The whole scheduler object is replaced, so its other settings keep whatever
        // InfluxSchedulerConfiguration defaults to.
        InfluxScheduler = new InfluxSchedulerConfiguration()
        {
            Period = new PeriodSpan(5, PeriodSpanUnit.Minutes)
        };

        // These defaults pass OnValidate: 2 days >= 6 h >= 10 min.
        Initialization = TimeSpan.FromHours(6);
        Hindcast = TimeSpan.FromMinutes(10);
        Timeout = TimeSpan.FromMinutes(5);

        RunHistoryToKeep = TimeSpan.FromDays(2);

        ControlRuleGroupsCollection = new EntityCollection<ModelControlRuleGroupBase>();
        RainBoundaryConfigurationsCollection = new EntityCollection<RainBoundaryConfiguration>();
        FlowBoundaryConfigurationsCollection = new EntityCollection<FlowBoundaryConfiguration>();
        LevelBoundaryConfigurationsCollection = new EntityCollection<LevelBoundaryConfiguration>();
        EquipmentsConstraintsCollection = new EntityCollection<EquipmentConstraints>();
    }

    /// <summary>
    /// The cast throws if Parent is not a HydraulicModel. GetOutputTimeSeries relies on it.
    /// </summary>
    public HydraulicModel Model => (HydraulicModel)Parent;

    /// <summary>
    /// Gets or sets the duration of initialization time series to include in the simulation run.
    /// </summary>
    /// <value>
    /// A time span specifying the duration of the initialization time series.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.MaximumHindcastDuration))]
    public TimeSpan Initialization { get; set; }

    /// <summary>
    /// Gets or sets the time offset at which a model state is saved.
    /// The model initialization time series must have inputted value
    /// some time earlier than the model hotstart save offset.
    /// </summary>
    /// <value>
    /// The state save offset.
    /// </value>
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HotstartSaveOffset))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    public TimeSpan HotstartSaveOffset { get; set; }

    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.RunImmediatelyAfterStartup))] 
    [DataMember]
    [ConfigurationPersistable]
    public bool RunImmediatelyAfterStartup { get; set; }

    /// <summary>
    /// The underlying list itself is returned, so adding or removing items changes what gets
    /// persisted.
    /// </summary>
    public IList<ModelControlRuleGroupBase> ControlRuleGroups => ControlRuleGroupsCollection.Collection;

    public IList<RainBoundaryConfiguration> RainBoundaryConfigurations => RainBoundaryConfigurationsCollection.Collection;

    public IList<FlowBoundaryConfiguration> FlowBoundaryConfigurations => FlowBoundaryConfigurationsCollection.Collection;

    public IList<LevelBoundaryConfiguration> LevelBoundaryConfigurations => LevelBoundaryConfigurationsCollection.Collection;

    public IList<EquipmentConstraints> EquipmentsConstraints => EquipmentsConstraintsCollection.Collection;

    /// <summary>
    /// Private, and named "ControlRuleGroups" in the data contract, so the serialized name matches
    /// the public list property. The other collection properties follow the same pattern.
    /// </summary>
    [DataMember(Name = "ControlRuleGroups")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ControlRules))]
    private EntityCollection<ModelControlRuleGroupBase> ControlRuleGroupsCollection { get; set; }

    [DataMember(Name = "RainBoundaryConfigurations")]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FieldRainBoundaryConfigurations))] 
    private EntityCollection<RainBoundaryConfiguration> RainBoundaryConfigurationsCollection { get; set; }

    [DataMember(Name = "FlowBoundaryConfigurations")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FieldFlowBoundaryConfigurations))]
    private EntityCollection<FlowBoundaryConfiguration> FlowBoundaryConfigurationsCollection { get; set; }

    [DataMember(Name = "LevelBoundaryConfigurations")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FieldLevelBoundaryConfigurations))] 
    private EntityCollection<LevelBoundaryConfiguration> LevelBoundaryConfigurationsCollection { get; set; }

    [DataMember(Name = "EquipmentsConstraints")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FieldEquipmentsConstraints))] 
    private EntityCollection<EquipmentConstraints> EquipmentsConstraintsCollection { get; set; }

    /// <summary>
    /// Each call creates a new task, and one task class serves both the online and offline paths.
    /// </summary>
    public override ITaskWithRunConfiguration CreateAssociatedTask() => new HydraulicModelTask(this);

    public override IOfflineSimulationTask CreateAssociatedOfflineTask() => new HydraulicModelTask(this);

    /// <summary>
    /// Delegates to the parent model through Model, so a HydraulicModel parent is required.
    /// </summary>
    public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore) => Model.GetOutputTimeSeries(entityStore);

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // The two checks are independent, so both errors can be reported at once. For example, a
        // 3-day initialization with 2 days of history fails here.
        if (RunHistoryToKeep < Initialization)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.RunHistoryLesserThanInitialization));
        }

        // Both comparisons are strict, so equal durations pass, for example initialization and
        // hindcast both at 10 minutes.
        if (Initialization < Hindcast)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.InitializationLesserThanHindcast));
        }
    }
}
