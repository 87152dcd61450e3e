/*
 * Base class for hydraulic model equipment, adding a required external identifier and a merge
 * method that subclasses extend.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
	public abstract class ModelEquipment : HydraulicModelElement
	{
		[DataMember, ConfigurationPersistable, Required, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Identifier))]
		public string ExternalId { get; set; }

		public virtual bool UpdateModelFields(ModelEquipment equipment)
		{
			bool modified = false;

			// Each field is copied only when the incoming value is not blank and differs; for
			// example an incoming Name of "  " keeps the current name.
			if (!string.IsNullOrWhiteSpace(equipment.Name) && !Name.Equals(equipment.Name))
			{
				Name     = equipment.Name;
				modified = true;
			}

			if (!string.IsNullOrWhiteSpace(equipment.Description) && !Description.Equals(equipment.Description))
			{
				Description = equipment.Description;
				modified    = true;
			}

			if (!string.IsNullOrWhiteSpace(equipment.ExternalId) && !ExternalId.Equals(equipment.ExternalId))
			{
				ExternalId = equipment.ExternalId;
				modified   = true;
			}
			// True when at least one of the three fields changed.
			return modified;
		}
	}
}
