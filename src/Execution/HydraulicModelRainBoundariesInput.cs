using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Base class for classes responsible to returns the rain values used as input for the rain boundaries
    /// </summary>
    public abstract class HydraulicModelRainBoundariesInput
    {
        protected abstract DataSample<TValue>[] GetRawSamples<TValue>();

        /// <summary>
        /// Get the values used as input for the rain boundaries, aggregated over the rain step
        /// </summary>
        /// <typeparam name="TValue">Type of the sample values</typeparam>
        /// <param name="start">Start of the time period</param>
        /// <param name="end">End of the time period</param>
        /// <param name="rainStep">Rain step</param>
        /// <returns></returns>
        public IEnumerable<TimeValue<TValue>> GetRainValues<TValue>(DateTime start, DateTime end, TimeSpan rainStep)
        {
            // Missing samples are dropped here, so a step holding only missing samples comes out
            // as missing rather than as zero.
            var samples = this.GetRawSamples<TValue>().Where(sample => sample.IsNotMissing()).ToArray();
            var currentStep = start;
            int sampleIndex = 0;
            // Both ends are inclusive: start 00:00, end 01:00, step 15 min gives five values, at
            // 00:00, 00:15, 00:30, 00:45 and 01:00.
            while (currentStep <= end)
            {
                var nextStep = currentStep + rainStep;
                var currentStepValues = new List<DataSample<TValue>>();
                // The single index only moves forward, so the samples must be sorted by time; an
                // out-of-order sample is skipped for every later step.
                while (sampleIndex < samples.Length && samples[sampleIndex].Time < nextStep)
                {
                    // Samples before start are consumed here but never added to any step.
                    if (samples[sampleIndex].Time >= currentStep)
                    {
                        currentStepValues.Add(samples[sampleIndex]);
                    }
                    sampleIndex++;
                }
                if (currentStepValues.Count > 0)
                {
                    // Each value is stamped with the start of its step and covers the half-open
                    // interval [currentStep, currentStep + rainStep).
                    yield return TimeValue<TValue>.Create(currentStep, AggregateValues(currentStepValues));
                }
                else
                {
                    // A step with no sample still yields an entry, so the output always has one
                    // value per step.
                    yield return TimeValue<TValue>.CreateMissing<TValue>(currentStep);
                }
                currentStep = currentStep + rainStep;
            }
        }

        /// <summary>
        /// Double and SpatialField rain is summed over the step; for any other type only the first
        /// sample of the step is kept.
        /// </summary>
        private static TValue AggregateValues<TValue>(IEnumerable<DataSample<TValue>> values)
        {
            //Special cases for value types that need to be summed up
            if (values is IEnumerable<DataSample<double>> doubleValues)
            {
                return (TValue)(object)doubleValues.Sum(v => v.Value);
            }
            if (values is IEnumerable<DataSample<SpatialField>> spatialFields)
            {
                return (TValue)(object)spatialFields.Select(v => v.Value).Sum();
            }
            // The caller only calls this with a non-empty list, so First cannot throw here.
            return values.First().Value;
        }
    }
}
