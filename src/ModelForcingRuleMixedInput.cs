/*
 * Supplies a forcing rule's input from time series. It wraps a HydraulicModelMixedInput, and when
 * samples are requested it writes its discrete-mode setting onto the query before handing the
 * query to that input's scalar sample lookup.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Defines a time series input for a ForcingRule.
/// </summary>
[DataContract(
	Name = nameof(ModelForcingRuleMixedInput),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelForcingRuleMixedInput))]
public class ModelForcingRuleMixedInput
	: ModelForcingRuleInputBase
{
	public ModelForcingRuleMixedInput()
	{
		// Created up front so that GetDataSamples has an input to call on a freshly constructed
		// object.
		this.ModelMixedInput = new HydraulicModelMixedInput();
	}

	[LocalizableDisplayName(typeof(HydraulicResourcesUI), "Projection")]
	[DataMember(Name = nameof(ModelMixedInput))]
	[ConfigurationPersistable]
	public HydraulicModelMixedInput ModelMixedInput { get; set; }

	[ConfigurationPersistable]
	[DataMember]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(UseDiscreteMode))]
	public bool UseDiscreteMode { get; set; }

	public override IEnumerable<DataSample<double>> GetDataSamples(ModelInputDataQuery query)
	{
		ValidationHelper.IsNotNull(query);

		// Overwrites the flag on the caller's query object, so that object keeps this input's mode
		// after the call returns.
		query.UseDiscreteMode = this.UseDiscreteMode;
		return this.ModelMixedInput.GetScalarDataSamples(query);
	}
}
