/*
 * Pairs an optional condition with a set of node-bound flow time series. The condition's
 * IsApplicable returns true when it has no condition series. Otherwise the sample valid at the
 * given time must be present, not missing and exactly equal to ConditionValue.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
	public class FlowBoundaryConditionalTimeSeries
	{
		/// <summary>
		/// Has no initializer, so it stays null unless it is set or deserialized.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ConditionGeneration))]
		public BoundaryConditionalTimeSeries ConditionalTimeSeries { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
		public Collection<FlowBoundaryConfigurationTimeSeries> TimeSeriesCollection { get; set; } = new Collection<FlowBoundaryConfigurationTimeSeries>();
	}

}
