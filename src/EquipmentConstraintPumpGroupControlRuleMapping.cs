/*
 * Configures a control rule mapping for a pump group. It extends
 * EquipmentConstraintPumpControlRuleMapping with a persisted list of group elements, and each
 * element names a model entity and its maximum pump flow.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(EquipmentConstraintPumpGroupControlRuleMapping),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(EquipmentConstraintPumpGroupControlRuleMapping))]
public class EquipmentConstraintPumpGroupControlRuleMapping
	: EquipmentConstraintPumpControlRuleMapping
{
	public EquipmentConstraintPumpGroupControlRuleMapping()
	{
		// Starts the list empty rather than null, so code can add elements to a newly constructed
		// mapping without first creating the collection.
		this.EquipmentConstraintPumpGroupElements = new Collection<EquipmentConstraintPumpGroupElement>();
	}

	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(EquipmentConstraintPumpGroupElements))]
	public Collection<EquipmentConstraintPumpGroupElement> EquipmentConstraintPumpGroupElements { get; set; }
}
