/*
 * Persisted configuration for a hydraulic model map view: a collection of time-series display
 * entries and a maximum query interval, attached to a parent HydraulicModel. Each entry serializes
 * private entity references for its series and color scale under the public names "TimeSeries" and
 * "ColorScale". Its public wrapper properties read and write the referenced Instance. An entry
 * also carries a sample type, a minimum and maximum, and discrete-scale and auto-range flags.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic;

[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HydraulicModelMapViewConfiguration))]
[DataContract(Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
public class HydraulicModelMapViewConfiguration : InfluxEntity
{
    /// <summary>
    /// The cast throws InvalidCastException if Parent is some other type, and yields null when
    /// Parent is null.
    /// </summary>
    public HydraulicModel Model => (HydraulicModel)Parent;

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // A missing parent is reported as a property error on Parent, so validation continues
        // instead of throwing.
        if (ParentId == null) context.AddPropertyError(() => Parent, HydraulicResourcesUI.ParentModelRequired);
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
    public Collection<HydraulicModelMapViewTimeSeriesConfiguration> TimeSeries { get; set; } = [];

    /// <summary>
    /// Defaults to one day and is declared positive with zero disallowed.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.MaximumQueryInterval))]
    [PositiveTimeSpan(AllowZero = false)]
    public TimeSpan MaximumQueryInterval { get; set; } = TimeSpan.FromDays(1);
}

[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
[DataContract(Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
public class HydraulicModelMapViewTimeSeriesConfiguration
{
    /// <summary>
    /// This is not a DataMember. Serialization goes through TimeSeriesReference, and this wrapper
    /// only gets or sets that reference's Instance.
    /// </summary>
    public KeyValueTableTimeSeries TimeSeries
    {
        get => TimeSeriesReference.Instance;
        set => TimeSeriesReference.Instance = value;
    }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.QueryType))]
    public DataSamplesTypes DataSamplesType { get; set; }

    public ColorScale ColorScale
    {
        get => ColorScaleReference.Instance;
        set => ColorScaleReference.Instance = value;
    }

    /// <summary>
    /// Minimum defaults to 0 and Maximum to 1. Nothing in this class requires Minimum to be below
    /// Maximum.
    /// </summary>
    [ConfigurationPersistable] 
    [DataMember]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Minimum))]
    public double Minimum { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.DiscreteScale))]
    public bool DiscreteScale { get; set; } = true;


    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Maximum))]
    public double Maximum { get; set; } = 1;

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.AutoRange))]
    public bool AutoRange { get; set; } = true;

    /// <summary>
    /// This private reference carries the DataMember name "TimeSeries", matching the public
    /// wrapper. Its new() initializer gives the wrapper an object to dereference on freshly
    /// constructed entries.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = "TimeSeries")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
    [RequiredEntityReference]
    private EntityReference<KeyValueTableTimeSeries> TimeSeriesReference { get; set; } = new();

    [ConfigurationPersistable]
    [DataMember(Name = "ColorScale")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ColorScale))]
    [RequiredEntityReference]
    private EntityReference<ColorScale> ColorScaleReference { get; set; } = new();
}
