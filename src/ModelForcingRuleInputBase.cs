/*
 * Declares the one operation that the forcing rule inputs share: producing double data samples for
 * a ModelInputDataQuery.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Base class for FixedValue and TimeSeries of a ForcingRule.
/// </summary>
[DataContract(
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), "ModelForcingRuleInput")]
public abstract class ModelForcingRuleInputBase
{
	/// <summary>
	/// The fixed-value input yields one sample at the query start, while the mixed input delegates
	/// to its time-series input.
	/// </summary>
	public abstract IEnumerable<DataSample<double>> GetDataSamples(ModelInputDataQuery query);
}
