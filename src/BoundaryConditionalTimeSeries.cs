using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// The configuration for conditional time series.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ConditionGeneration))]
    public class BoundaryConditionalTimeSeries
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoundaryConditionalTimeSeries"/>.
        /// </summary>
        public BoundaryConditionalTimeSeries()
        {
            // Created eagerly so the ConditionTimeSeries accessors never dereference a null
            // reference right after construction.
            this.ConditionTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        /// <summary>
        /// Gets or sets the condition of the time series selection.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.GenerationConditionValue))]
        public double ConditionValue { get; set; }

        /// <summary>
        /// Gets or sets the time series.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries ConditionTimeSeries
        {
            // Persisted through the private reference member, serialized under the
            // ConditionTimeSeries name, so this property itself is not a data member.
            get => this.ConditionTimeSeriesReference.Instance;
            set => this.ConditionTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the condition of the time series selection.
        /// </summary>
        [DataMember(Name = nameof(ConditionTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.GenerationConditionTimeSeries))]
        private ScalarTimeSeriesReference ConditionTimeSeriesReference { get; set; }

        /// <summary>
        /// Indicates if the condition is fullfilled.
        /// </summary>
        /// <param name="time">The actual time.</param>
        /// <returns>True if the condition is applicable.</returns>
        public virtual bool IsApplicable(DateTime time)
        {
            // With no condition series configured, the condition always holds.
            if (this.ConditionTimeSeries == null)
            {
                return true;
            }

            // A missing or missing-flagged sample makes the condition fail rather than pass.
            DataSample<double> dataSample = this.ConditionTimeSeries.GetValidDataSample(time);

            // Exact double equality: a condition of 1 matches only a sample of exactly 1.0, not
            // 0.9999.
            return dataSample != null && dataSample.IsNotMissing() && dataSample.Value == this.ConditionValue;
        }
    }
}
