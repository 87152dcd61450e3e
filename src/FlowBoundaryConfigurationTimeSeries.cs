/*
 * A flow boundary time series entry: a concrete, serializable subclass that adds no members of its
 * own.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
	public class FlowBoundaryConfigurationTimeSeries : HydraulicModelConfigurationTimeSeries
	{
	}
}
