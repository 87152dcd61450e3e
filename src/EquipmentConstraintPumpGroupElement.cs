/*
 * Holds one member of a pump group: the required identifier of a model entity and the maximum flow
 * set for that pump, both serialized and persisted.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(EquipmentConstraintPumpGroupElement),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(EquipmentConstraintPumpGroupElement))]
public class EquipmentConstraintPumpGroupElement
{
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), "ModelEntity")]
	[Required]
	public string ModelEntityIdentifier { get; set; }

	/// <summary>
	/// Checked by the PositiveValue attribute; a value never set stays at the double default of 0.
	/// </summary>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(MaximumPumpFlow))]
	[PositiveValue(false)]
	public double MaximumPumpFlow { get; set; }
}
