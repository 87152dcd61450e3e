/*
 * Describes one read of run results: the UTC time window, forecast time, run directory and model,
 * plus a list of elements naming which model objects to read for each result type. The constructor
 * validates its inputs before any state is set. Elements are appended afterwards by one of two
 * methods: one appends without merging, the other folds an element into an existing one with the
 * same Type and PollutantName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicReadResultQuery
    {
        public HydraulicReadResultQuery(DateTime startTime, DateTime endTime, DateTime timeOfForecast, string runDirectory, HydraulicModel model)
        {
            ValidationHelper.IsNotNull(model);
            ValidationHelper.IsNotNullOrWhiteSpace(runDirectory);
            ValidationHelper.IsUtcDateTime(startTime);
            ValidationHelper.IsUtcDateTime(endTime);
            ValidationHelper.IsUtcDateTime(timeOfForecast);
            ValidationHelper.IsGreaterThan(endTime, startTime);

            Elements = new List<HydraulicReadResultElement>();
            StartTime = startTime;
            EndTime = endTime;
            TimeOfForecast = timeOfForecast;
            RunDirectory = runDirectory;
            Model = model;
        }
        public HydraulicModel Model { get; }
        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
        public DateTime TimeOfForecast { get; }
        public string RunDirectory { get; }
        public IList<HydraulicReadResultElement> Elements { get; }

        /// <summary>
        /// Does not merge, so calling this twice with the same Type can leave two elements of that
        /// type in the list; empty elements are dropped.
        /// </summary>
        public void AddElementIfNotEmpty(HydraulicReadResultElement element)
        {
            ValidationHelper.IsNotNull(element);
            if (element.IsNotEmpty)
            {
                Elements.Add(element);
            }
        }

        /// <summary>
        /// Merges into the first element of the same Type and pollutant name instead of adding a
        /// second one.
        /// </summary>
        public void AddReadResultsToElement(HydraulicReadResultElement element)
        {
            ValidationHelper.IsNotNull(element);
            if (element.IsNotEmpty)
            {
                // PollutantName is null for non-pollutant elements, so those match by Type alone.
                var existingElementsForType = Elements.FirstOrDefault(t => t.Type == element.Type && t.PollutantName == element.PollutantName);
                if (existingElementsForType != null)
                {
                    // Objects whose Id the existing element already holds are filtered out first,
                    // because AddLink, AddNode and AddCatchment throw on a repeated Id; the
                    // instance already held is kept.
                    existingElementsForType.AddLinks(element.Links.Where(l => !existingElementsForType.ContainsLink(l)));
                    existingElementsForType.AddNodes(element.Nodes.Where(n => !existingElementsForType.ContainsNode(n)));
                    existingElementsForType.AddCatchments(element.Catchments.Where(c => !existingElementsForType.ContainsCatchment(c)));
                }
                else
                {
                    Elements.Add(element);
                }
            }
        }
    }
}
