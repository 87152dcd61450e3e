/*
 * An abstract base that adds a model node identifier to the mixed double input.
 * FlowBoundaryConfiguration collects these node identifiers for node validation.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
	public abstract class HydraulicModelConfigurationTimeSeries : ModelMixedInputDouble
	{
		/// <summary>
		/// Gets or sets the node identifier.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.NodeId))]
		public string NodeId { get; set; }
	}
}
