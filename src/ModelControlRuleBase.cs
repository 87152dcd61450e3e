using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Extensions;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Abstract class that represents a regulation rule in the hydraulic model component
/// </summary>
[DataContract(Name = nameof(ModelControlRuleBase), Namespace = "http://schemas.fendavia.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelControlRuleBase))]
public abstract class ModelControlRuleBase : HydraulicModelElement
{
    /// <summary>
    /// Gets or sets rule condition value.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.GenerationConditionValue))]
    public double ConditionValue { get; set; }

    /// <summary>
    /// Gets or sets rule condition time series.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ConditionTimeSeries
    {
        // The reference object is created in the constructor, so this getter never dereferences
        // null; the series it holds may still be null.
        get => ConditionTimeSeriesReference.Instance;
        set => ConditionTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets hindcast force rule.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Hindcast))]
    public ModelForcingRuleBase HindcastForcingRule { get; set; }

    /// <summary>
    /// Gets or sets forecast force rule.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Forecast))]
    public ModelForcingRuleBase ForecastForcingRule { get; set; }

    /// <summary>
    /// The private reference is what gets serialized, under the public property's name, so the
    /// stored contract keeps the ConditionTimeSeries key.
    /// </summary>
    [DataMember(Name = nameof(ConditionTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.GenerationConditionTimeSeries))]
    private ScalarTimeSeriesReference ConditionTimeSeriesReference { get; set; }

    /// <summary>
    /// The reference must exist before any access to ConditionTimeSeries, whose getter and setter
    /// both go through it.
    /// </summary>
    public ModelControlRuleBase()
    {
        ConditionTimeSeriesReference = new ScalarTimeSeriesReference();
    }

    /// <summary>
    /// Convert EM2S model rule to I-rtc used rules.
    /// </summary>
    public IEnumerable<ControlRuleBase> Convert(IInfluxTaskExecutionContext context, ControlRuleConvertQuery query)
    {
        ValidationHelper.IsNotNull(query);
        var rtcRules = new List<ControlRuleBase>();
        // The condition is checked once at the time of forecast and gates both periods; if it
        // fails, the result is an empty list.
        if (query.ControlRule.ConditionIsVerified(query.TimeOfForecast))
        {
            // Hindcast covers start to time of forecast and forecast covers time of forecast to
            // end, so the two sets of rules meet at the time of forecast.
            if (query.ControlRule.HindcastForcingRule != null)
            {
                // The rule being converted comes from the query, while the name stamped on each
                // built rule comes from this instance.
                rtcRules.AddRange(this.ConvertSamplesToRtcInputs(context, query.ControlRule, query.StartTime, query.TimeOfForecast, query.ControlRule.HindcastForcingRule, query.ReduceIntervals, query.ControlRule.GetType()));
            }

            if (query.ControlRule.ForecastForcingRule != null)
            {
                rtcRules.AddRange(this.ConvertSamplesToRtcInputs(context, query.ControlRule, query.TimeOfForecast, query.EndTime, query.ControlRule.ForecastForcingRule, query.ReduceIntervals, query.ControlRule.GetType()));
            }
        }

        return rtcRules;
    }

    /// <summary>
    /// Verifies if the control rule is verified based on the forcing time series for the parameter time.
    /// </summary>
    public bool ConditionIsVerified(DateTime time)
    {
        // A rule with no condition series is treated as always active.
        if (ConditionTimeSeries == null)
        {
            return true;
        }

        DataSample<double> sample = ConditionTimeSeries.GetValidDataSample(time);
        // Exact floating-point equality is used, so a condition value of 1 matches a sample of 1.0
        // but not 0.9999.
        return sample != null && sample.IsNotMissing() && sample.Value == ConditionValue;
    }

    protected abstract Type[] GetSupportedForcingRulesTypes();

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // A rule with neither forcing rule would convert to nothing, so at least one is required.
        if (HindcastForcingRule == null && ForecastForcingRule == null)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.MandatoryAtLeastOneForcingRule));
        }

        if (HindcastForcingRule != null && !IsSupportedForcingRuleType(HindcastForcingRule))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.NotSupportedHindcastForcingRule));
        }

        if (ForecastForcingRule != null && !IsSupportedForcingRuleType(ForecastForcingRule))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.NotSupportedForecastForcingRule));
        }

        // Backslash and slash are refused in names.
        if (Name.Contains('\\') || Name.Contains('/'))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.InvalidCaracterOnEntityName));
        }
    }

    protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
    {
        base.OnInpectModelStructureForValidation(context);

        // Target link, target node and link to regulate are collected for both forcing rules;
        // empty identifiers are skipped rather than queued.
        var hindCastLinkToValidate = HindcastForcingRule?.GetTargetLinkId();

        if (!string.IsNullOrEmpty(hindCastLinkToValidate))
        {
            context.AddLinksIdentifiersToValidate(hindCastLinkToValidate);
        }

        var hindCastNodeToValidate = HindcastForcingRule?.GetTargetNodeId();

        if (!string.IsNullOrEmpty(hindCastNodeToValidate))
        {
            context.AddNodesIdentifiersToValidate(hindCastNodeToValidate);
        }

        var hindCastRegulationLinkToValidate = HindcastForcingRule?.GetLinkToRegulate();

        if (!string.IsNullOrEmpty(hindCastRegulationLinkToValidate))
        {
            context.AddLinksIdentifiersToValidate(hindCastRegulationLinkToValidate);
        }

        var forecastRegulationLinkToValidate = ForecastForcingRule?.GetLinkToRegulate();

        if (!string.IsNullOrEmpty(forecastRegulationLinkToValidate))
        {
            context.AddLinksIdentifiersToValidate(forecastRegulationLinkToValidate);
        }

        var forecastLinkToValidate = ForecastForcingRule?.GetTargetLinkId();

        if (!string.IsNullOrEmpty(forecastLinkToValidate))
        {
            context.AddLinksIdentifiersToValidate(forecastLinkToValidate);
        }

        var forecastNodeToValidate = ForecastForcingRule?.GetTargetNodeId();

        if (!string.IsNullOrEmpty(forecastNodeToValidate))
        {
            context.AddNodesIdentifiersToValidate(forecastNodeToValidate);
        }
    }

    /// <summary>
    /// The model link input for control rule should follow a specific type.
    /// </summary>
    /// <param name="context">validation context.</param>
    /// <param name="linkType">link type to validate.</param>
    protected void ValidateLinkType(IConfigurationVersionObjectValidationContext context, LinkType linkType)
    {
        ValidateForcingRuleLink(HindcastForcingRule, context, linkType);
        ValidateForcingRuleLink(ForecastForcingRule, context, linkType);
    }

    protected void ValidateNodeId(IObjectValidationContext context)
    {
        // Only water level forcing rules need a node id; any other type, or null, passes this
        // check. One error is raised even if both rules fail.
        if (!((HindcastForcingRule is not WaterLevelRegulationForcingRule hindcastRule || !string.IsNullOrWhiteSpace(hindcastRule.NodeId)) &&
            (ForecastForcingRule is not WaterLevelRegulationForcingRule forecastRule || !string.IsNullOrWhiteSpace(forecastRule.NodeId))))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.EmptyNodeId));
        }
    }

    protected void ValidateLinkToRegulate(IObjectValidationContext context)
    {
        // Only flow forcing rules need a link to regulate; any other type, or null, passes this
        // check.
        if (!((HindcastForcingRule is not FlowRegulationForcingRule hindcastRule || !string.IsNullOrWhiteSpace(hindcastRule.ModelLinkToRegulate)) &&
            (ForecastForcingRule is not FlowRegulationForcingRule forecastRule || !string.IsNullOrWhiteSpace(forecastRule.ModelLinkToRegulate))))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.EmptyLinkId));
        }
    }

    private void ValidateForcingRuleLink(ModelForcingRuleBase forcingRule, IConfigurationVersionObjectValidationContext context, LinkType linkType)
    {
        if (!string.IsNullOrEmpty(forcingRule?.LinkId))
        {
            // Without a parent hydraulic model there is nothing to check against, so the link is
            // accepted silently.
            var hydraulicModel = this.FirstParentOfType<HydraulicModel>();
            if (hydraulicModel == null)
            {
                return;
            }

            var availableLinks = hydraulicModel.ModelStructure.GetAllLinks();
            // Ids compare without case, but the link type must match exactly.
            if (!availableLinks.Any(link => link.Id.Equals(forcingRule?.LinkId, StringComparison.OrdinalIgnoreCase) && link.Type.Equals(linkType)))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(HydraulicResourcesUI.InvalidLinkType, linkType.ToString())));
            }
        }
    }

    private bool IsSupportedForcingRuleType(ModelForcingRuleBase forcingRule)
    {
        // Exact type match: a subclass of a supported forcing rule type is rejected.
        return this.GetSupportedForcingRulesTypes().Any(t => t == forcingRule.GetType());
    }

    private IEnumerable<ControlRuleBase> ConvertSamplesToRtcInputs(
        IInfluxTaskExecutionContext context,
        ModelControlRuleBase controlRule,
        DateTime start,
        DateTime end,
        ModelForcingRuleBase forcingRuleInput,
        bool reduceIntervals,
        Type ruleType)
    {
        ValidationHelper.IsNotNull(forcingRuleInput);
        var converter = context.ServiceProvider.GetService<IModelControlRuleConverter>();

        // Each pair of consecutive samples becomes one rule spanning the first sample's time to
        // the next, carrying the first sample's value.
        var samples = converter.GetDataSamples(start, end, controlRule, forcingRuleInput).ToArray();
        var rtcRules = new List<ControlRuleBase>();
        var rtcInputRulesDataSamples = reduceIntervals ? this.ReduceSamples(start, samples) : samples;
        if (rtcInputRulesDataSamples.Count > 0)
        {
            var referSample = rtcInputRulesDataSamples[0];
            foreach (var sample in rtcInputRulesDataSamples.Skip(1))
            {
                var rtcRule = forcingRuleInput.Build(controlRule.Id, referSample.Time, sample.Time, referSample.Value, ruleType);
                rtcRule.InfluxEntityRuleName = Name;
                referSample = sample;
                rtcRules.Add(rtcRule);
            }

            // The last sample's value is extended to the end of the period unless it already sits
            // at the end, which avoids a zero-length rule.
            if (referSample.Time < end)
            {
                var rtcRule = forcingRuleInput.Build(controlRule.Id, referSample.Time, end, referSample.Value, ruleType);
                rtcRule.InfluxEntityRuleName = Name;
                rtcRules.Add(rtcRule);
            }
        }

        return rtcRules;
    }

    /// <summary>
    /// Reduces the number of periods twhen original samples stays with equal value.
    /// </summary>
    private IList<DataSample<double>> ReduceSamples(DateTime startTime, DataSample<double>[] samples)
    {
        // The start must be UTC, because the first sample is moved to exactly this time.
        ValidationHelper.IsUtcDateTime(startTime);
        ValidationHelper.IsNotNull(samples);
        List<DataSample<double>> reducedSamples = new List<DataSample<double>>();

        // no samples for this forcing rule period
        if (samples.Length == 0)
        {
            return Array.Empty<DataSample<double>>();
        }

        // set start of current sample time as start of the simulation
        var currentSample = samples[0].Time == startTime ? samples[0] : samples[0].DuplicateWithTime(startTime);

        foreach (var sample in samples.Skip(1))
        {
            // Runs of equal values collapse into their first sample. For example, values 1, 1, 2,
            // 2, 1 become 1, 2, 1.
            if (currentSample.Value != sample.Value)
            {
                // Current sample has a different value than the one of the next time,
                // is necessary to add the current sample to the list and set a new sample of this new value to be compared with next time sample.
                reducedSamples.Add(currentSample);
                // The new run starts at this sample's own time.
                currentSample = sample;
            }
        }

        // in the end, the last next time sample to compare will be the final of the simulation, so it is necessary to add the last sample
        // Is necessary to avoid repeat the last sample with two times, otherwise it will generate two rules in the same time,
        // one for the samples of previous period, and other to the actual.
        if (currentSample.Time != reducedSamples.LastOrDefault()?.Time)
        {
            reducedSamples.Add(currentSample);
        }

        // Kept in time order for the interval builder.
        return reducedSamples.OrderBy(r => r.Time).ToList();
    }
}
