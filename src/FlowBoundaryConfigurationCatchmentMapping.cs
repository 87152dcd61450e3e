using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic
{
	/// <summary>
	/// Implements a catchment to node binding with metadata.
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TableMapping))]
	public class FlowBoundaryConfigurationCatchmentMapping
	{
		/// <summary>
		/// Gets or sets the name of the catchment.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[Required]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Catchment))]
		public string EntityCatchmentName { get; set; }

		/// <summary>
		/// Gets or sets the node identifier.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[Required]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ModelNode))]
		public string NodeId { get; set; }
	}
}
