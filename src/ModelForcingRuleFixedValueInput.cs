/*
 * Supplies a forcing rule's input as a single constant. GetDataSamples uses only the query's start
 * time and yields one raw sample that carries FixedValue.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Defines a fixed input for a ForcingRule.
/// </summary>
[DataContract(
	Name = nameof(ModelForcingRuleFixedValueInput),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelForcingRuleFixedValueInput))]
public class ModelForcingRuleFixedValueInput
	: ModelForcingRuleInputBase
{
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(FixedValue))]
	[DataMember(Name = nameof(FixedValue))]
	[ConfigurationPersistable]
	public double FixedValue { get; set; }

	public override IEnumerable<DataSample<double>> GetDataSamples(ModelInputDataQuery query)
	{
		ValidationHelper.IsNotNull(query);
		// The query must not be null and its start must be UTC. Because the method is an iterator,
		// both checks run on the first enumeration, not at the call.
		ValidationHelper.IsUtcDateTime(query.StartTime);

		// Yields exactly one sample at the start time, with the flag true and default quality. For
		// example, FixedValue 3.5 with a 06:00Z start gives the single point (06:00Z, 3.5).
		yield return InfluxDataSampleHelper.CreateRaw(
			query.StartTime,
			this.FixedValue,
			true,
			default(DataSampleQuality));
	}
}
