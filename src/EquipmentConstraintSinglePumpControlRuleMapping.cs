/*
 * Maps a pump control rule to one model entity, adding only that required identifier to the base
 * pump mapping and satisfying IEquipmentConstraintHydraulicSingleElementMapping.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(EquipmentConstraintSinglePumpControlRuleMapping),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(EquipmentConstraintSinglePumpControlRuleMapping))]
public class EquipmentConstraintSinglePumpControlRuleMapping
	: EquipmentConstraintPumpControlRuleMapping
	, IEquipmentConstraintHydraulicSingleElementMapping
{
	/// <summary>
	/// The one entity this mapping applies to, where the group mapping holds a list of elements
	/// instead.
	/// </summary>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), "ModelEntity")]
	[Required]
	public string ModelEntityIdentifier { get; set; }
}
