/*
 * Validates a mixed input for the hydraulic model. Each entry of the inherited InputCollection
 * must have a time series, and that series must be a ScalarTimeSeries. Errors go to the context
 * instead of being thrown, so one pass reports every bad entry.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(HydraulicModelMixedInput),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicModelMixedInput))]
public class HydraulicModelMixedInput
	: ModelMixedInputDouble
	, IConfigurationVersionValidatableObject
{
	public void Validate(IConfigurationVersionObjectValidationContext context)
	{
		foreach (ModelMixedInputTimeSeries modelInput in this.InputCollection)
		{
			if (modelInput.TimeSeries == null)
			{
				// A missing series gets a fixed message, and the type check below is skipped for
				// it, so each entry adds at most one error.
				context.AddError(new ObjectValidationError(
					default(ObjectValidationErrorType),
					HydraulicResourcesUI.TimeSeriesIsRequiredForTheInput));
			}
			else if (!(modelInput.TimeSeries is ScalarTimeSeries))
			{
				// The message includes the series name, so the user can find the wrong input among
				// several.
				context.AddError(new ObjectValidationError(
					default(ObjectValidationErrorType),
					StringHelper.FormatCurrentCulture(
						HydraulicResourcesUI.WrongInputType,
						modelInput.TimeSeries.Name)));
			}
		}
	}
}
