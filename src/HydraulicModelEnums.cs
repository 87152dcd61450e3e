/*
 * Enumerations and small interfaces shared across the hydraulic model. Only
 * HydraulicModelScalarDataSourceVariable is a data contract with localized display names; the rest
 * are plain enums.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// Serialized under a fixed contract name and namespace, with members serialized by name, so
    /// renaming a member changes stored data. Numbering starts at 1 and differs from
    /// HydraulicModelResultType: Level 1 matches WaterLevel 1, but Flow is 2 here and 0 there, so a
    /// numeric cast between the two enums mismatches.
    /// </summary>
    [DataContract(Name = "HydraulicModelScalarDataSourceVariable", Namespace = "http://schemas.example/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HydraulicModelResultType))]
    public enum HydraulicModelScalarDataSourceVariable
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Level))]
        Level = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Flow))]
        Flow = 2,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.OpeningPercentage))]
        OpeningPercentage = 3,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Volume))]
        Volume = 4,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Speed))]
        Speed = 5,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.GatePosition))]
        GatePosition = 6,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.RainfallRate))]
        RainfallRate = 7,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Capacity))]
        Capacity = 8,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Pollutant))]
        Pollutant = 9
    }

    /// <summary>
    /// With no explicit values, Guillotine is 0 and the default.
    /// </summary>
    public enum GateTypeEnum
    {
        Guillotine,
        Butterfly,
        Overflow,
        Orifice
    }

    /// <summary>
    /// Maps an equipment constraint to one model entity by identifier.
    /// </summary>
    public interface IEquipmentConstraintHydraulicSingleElementMapping
    {
        string ModelEntityIdentifier { get; set; }
    }

    public enum NodeType
    {
        Node,
        StorageTank,
        Outfall
    }

    public enum LinkType
    {
        Link,
        Valve,
        Weir,
        Pump
    }

    /// <summary>
    /// Unknown is 0, so an unset value reads as Unknown.
    /// </summary>
    public enum ControlRuleType
    {
        Unknown,
        Flow,
        Level,
        State,
        Position
    }

    public enum PositionForcingRuleType
    {
        AbsolutePosition,
        OpeningPercentage
    }
}
