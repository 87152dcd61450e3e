/*
 * Turns flow and level boundary configurations into one boundary input per model node, each
 * holding time/value pairs and stamped with the configuration id. Flow and level time series share
 * one path: it samples each series over the context window at the context step and keeps the
 * non-missing samples in time order. Flow passes true to force a sample at the start time; level
 * passes false. Catchment flow takes a different path: it resolves each mapped catchment by name
 * from the entity store, reads the catchment's attached DrainFlow series, and throws if either the
 * catchment or the series is absent.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution;

using System;
using System.Collections.Generic;
using System.Linq;

using Entities;
using Influx.Execution;
using TimeSeries;

/// <summary>
/// Converts boundaries from <see cref="InfluxEntity"/> to boundaries usable in a hydraulic model.
/// </summary>
public class HydraulicModelBoundariesConditionsConverter : IHydraulicModelBoundariesConditionsConverter
{
    /// <summary>
    /// Tag under which a catchment's drain flow scalar series is attached;
    /// GetCatchmentsBoundariesInput looks it up on each mapped catchment.
    /// </summary>
    public const string DrainFlowTag = "DrainFlow";

    /// <summary>
    /// Supplies the entities from which catchments are resolved; only the catchment conversion
    /// reads it.
    /// </summary>
    private readonly IExecutionEntityStore entityStore;

    public HydraulicModelBoundariesConditionsConverter(IExecutionEntityStore entityStore)
    {
        ValidationHelper.IsNotNull(entityStore);
        this.entityStore = entityStore;
    }

    /// <summary>
    /// Builds one input per series in the flow configuration's time series collection and forces a
    /// data sample at the start time.
    /// </summary>
    public IEnumerable<HydraulicModelElementBoundariesInput> ConvertFlowTimeSeriesToBoundariesInputs(ConvertFlowBoundaryContext context)
    {
        ValidationHelper.IsNotNull(context);

        List<HydraulicModelElementBoundariesInput> convertedBoundaryConditions = new List<HydraulicModelElementBoundariesInput>();
        convertedBoundaryConditions.AddRange(GetTimeSeriesBoundariesInput(context.Configuration.Id, context.Configuration.FlowBoundaryConditionalTimeSeries.TimeSeriesCollection, context.StartTime, context.EndTime, context.TimeStep, true));

        return convertedBoundaryConditions;
    }

    /// <summary>
    /// Yields one input per catchment mapping entry, in mapping order. A missing catchment or drain
    /// flow series throws NotSupportedException for the whole call, so no partial list comes back.
    /// </summary>
    public IEnumerable<HydraulicModelElementBoundariesInput> ConvertFlowCatchmentsToBoundariesInputs(ConvertFlowBoundaryContext context)
    {
        ValidationHelper.IsNotNull(context);

        List<HydraulicModelElementBoundariesInput> convertedBoundaryConditions = new List<HydraulicModelElementBoundariesInput>();
        convertedBoundaryConditions.AddRange(GetCatchmentsBoundariesInput(context.Configuration, context.StartTime, context.EndTime, entityStore));

        return convertedBoundaryConditions;
    }

    /// <summary>
    /// Uses the same sampling path as the flow time series but does not force a sample at the start
    /// time.
    /// </summary>
    public IEnumerable<HydraulicModelElementBoundariesInput> ConvertLevelBoundaries(ConvertLevelBoundaryContext context)
    {
        ValidationHelper.IsNotNull(context);

        return GetTimeSeriesBoundariesInput(context.Configuration.Id,
                                            context.Configuration.LevelBoundaryConditionalTimeSeries.TimeSeriesCollection,
                                            context.StartTime,
                                            context.EndTime,
                                            context.TimeStep,
                                            false);
    }

    /// <summary>
    /// conditionId is stamped on every input. Entries that SelectNonNull drops produce no input, so
    /// an empty collection gives an empty list.
    /// </summary>
    private List<HydraulicModelElementBoundariesInput> GetTimeSeriesBoundariesInput(Guid conditionId,
                                                                                    IEnumerable<HydraulicModelConfigurationTimeSeries> timeSeriesCollection,
                                                                                    DateTime start,
                                                                                    DateTime end,
                                                                                    TimeSpan timeStep,
                                                                                    bool forceDataSampleAtStartTime)
    {
        List<HydraulicModelElementBoundariesInput> convertedBoundaryConditions = new List<HydraulicModelElementBoundariesInput>();
        foreach (HydraulicModelConfigurationTimeSeries timeSeries in timeSeriesCollection.SelectNonNull())
        {
            DataSample<double>[] timeSeriesDataSamples = GetTimeSeriesDataSamples(timeSeries, start, end, timeStep, forceDataSampleAtStartTime);
            // The series' NodeId becomes the model element id, and the constructor copies each
            // sample's time and value.
            HydraulicModelElementBoundariesInput boundariesInput = new HydraulicModelElementBoundariesInput(timeSeries.NodeId, conditionId, timeSeriesDataSamples);

            convertedBoundaryConditions.Add(boundariesInput);
        }
        return convertedBoundaryConditions;
    }

    /// <summary>
    /// Drops missing samples before sorting and then orders by Time, whatever order the query
    /// returned. Example: samples at 10:10, 10:00 (missing) and 10:05 give [10:05, 10:10].
    /// </summary>
    private DataSample<double>[] GetTimeSeriesDataSamples(ModelMixedInputDouble timeSeries, DateTime start, DateTime end, TimeSpan timeStep, bool forceDataSampleAtStartTime)
    {
        return timeSeries
            .GetScalarDataSamples(new ModelInputDataQuery(start, end, timeStep, forceDataSampleAtStartTime))
            .Where(s => s.IsNotMissing())
            .OrderBy(s => s.Time)
            .ToArray();
    }

    private IEnumerable<HydraulicModelElementBoundariesInput> GetCatchmentsBoundariesInput(FlowBoundaryConfiguration configuration, DateTime start, DateTime end, IExecutionEntityStore entityStore)
    {
        List<HydraulicModelElementBoundariesInput> convertedBoundaryConditions = new List<HydraulicModelElementBoundariesInput>();
        // Resolves the catchments once per call from the store's entities; each mapping entry is
        // then matched against this list.
        IReadOnlyList<Catchment> catchments = configuration.GetCatchments(entityStore.Entities);
        foreach (FlowBoundaryConfigurationCatchmentMapping catchmentMapping in configuration.Mapping)
        {
            // The name match ignores case. SingleOrDefault throws InvalidOperationException if two
            // catchments match, for example 'North' and 'NORTH'.
            Catchment entityCatchment = catchments.SingleOrDefault(c => catchmentMapping.EntityCatchmentName.Equals(c.Name, StringComparison.OrdinalIgnoreCase));
            if (entityCatchment == null)
            {
                throw new NotSupportedException(HydraulicResourcesUI.CatchmentCanNotBeNullInFlowBoundaryConfiguration.FormatInvariantCulture(configuration.Name));
            }

            ScalarTimeSeries drainFlowTimeSeries = entityCatchment.GetAttachedScalarTimeSeries(DrainFlowTag);
            if (drainFlowTimeSeries == null)
            {
                throw new NotSupportedException(HydraulicResourcesUI.DrainFlowTimeSeriesIsNull.FormatInvariantCulture(entityCatchment.Name));
            }

            // Unlike the time series path, this applies no time step and does not re-sort. It
            // filters with IsValidAndNotMissing rather than IsNotMissing.
            DataSample<double>[] dataSamples = drainFlowTimeSeries
                .GetDataSamples(start, end, false, TimeSeriesExtensionQueryFlags.None)
                .Where(x => x.IsValidAndNotMissing()).ToArray();

            HydraulicModelElementBoundariesInput boundariesInput = new HydraulicModelElementBoundariesInput(catchmentMapping.NodeId, configuration.Id, dataSamples);
            convertedBoundaryConditions.Add(boundariesInput);
        }
        return convertedBoundaryConditions;
    }
}
