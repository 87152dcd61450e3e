/*
 * Produces one rain boundary input per area mapping of a rain configuration, keyed by the
 * mapping's catchment id. Areas whose parent is stored as a table time series are read in bulk
 * first. In each table sample, each row names an entity by GUID and gives a value, and rows for
 * mapped entities are regrouped into sample lists per entity name. Other areas query their own raw
 * rain scalar series directly. GUID lookups are cached across calls in entityMappingStates, and
 * that cache also rejects two resolved entities with the same name.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution;

using System;
using System.Collections.Generic;
using System.Linq;

using Entities;
using Influx.Execution;
using TimeSeries;

/// <summary>
/// Converts rain boundaries from <see cref="InfluxEntity"/> to boundaries usable in a hydraulic model.
/// </summary>
public class HydraulicModelRainBoundariesConditionsConverter : IHydraulicModelRainBoundariesConditionsConverter
{
    /// <summary>
    /// Source of entities for the area lookups, the GUID resolution and the parent storage test.
    /// </summary>
    private readonly IExecutionEntityStore entityStore;
    /// <summary>
    /// Cache of entity id to mapping state, kept for the converter's lifetime; a null value records
    /// an id that resolved to no named entity so it is not looked up again. Only the name is reused
    /// from it: whether the entity is mapped is decided for each configuration.
    /// </summary>
    private readonly Dictionary<Guid, EntityMappingState> entityMappingStates;

    public HydraulicModelRainBoundariesConditionsConverter(IExecutionEntityStore entityStore)
    {
        ValidationHelper.IsNotNull(entityStore);

        this.entityStore = entityStore;
        entityMappingStates = new Dictionary<Guid, EntityMappingState>();
    }

    /// <summary>
    /// Only StartTime and EndTime are read from the context, so samples keep their stored times
    /// rather than being resampled to TimeStep.
    /// </summary>
    public IEnumerable<HydraulicModelStandardRainBoundariesInput> Convert(ConvertRainBoundaryContext context)
    {
        ValidationHelper.IsNotNull(context);
        List<HydraulicModelStandardRainBoundariesInput> convertedBoundaryConditions = new List<HydraulicModelStandardRainBoundariesInput>();
        convertedBoundaryConditions.AddRange(GetCatchmentsBoundariesInput(context.Configuration, context.StartTime, context.EndTime));

        return convertedBoundaryConditions;
    }

    private IEnumerable<HydraulicModelStandardRainBoundariesInput> GetCatchmentsBoundariesInput(RainBoundaryConfiguration configuration, DateTime start, DateTime end)
    {
        List<HydraulicModelStandardRainBoundariesInput> convertedBoundaryConditions = new List<HydraulicModelStandardRainBoundariesInput>();

        // Table-stored data for all table-stored areas is gathered before the mapping loop, which
        // then picks from it by area name.
        Dictionary<string, List<DataSample<double>>> dataSamplesFromOptimizedStorageGroupByAreaName = GetDataSamplesFromOptimizedStorageGroupByAreaName(configuration, start, end);

        IReadOnlyList<RainArea> areas = configuration.GetAllAreas(entityStore.Entities, true);
        convertedBoundaryConditions.AddRange(GetCatchmentsBoundariesInput(configuration,
                                                                          start,
                                                                          end,
                                                                          areas,
                                                                          dataSamplesFromOptimizedStorageGroupByAreaName));

        return convertedBoundaryConditions;
    }

    private Dictionary<string, List<DataSample<double>>> GetDataSamplesFromOptimizedStorageGroupByAreaName(RainBoundaryConfiguration configuration, DateTime start, DateTime end)
    {
        Dictionary<string, List<DataSample<double>>> dataSamplesFromOptimizedStorageGroupByAreaName = new Dictionary<string, List<DataSample<double>>>();

        IEnumerable<RainArea> areasSavedAsTableTimeseries = configuration.GetAreasSavedAsTableTimeseries();
        // Contains compares these names case-sensitively, unlike the case-insensitive area match
        // in the mapping loop. Example: mapping 'north' with entity 'North' finds the area, but
        // its rows are never marked mapped, so its input comes out empty.
        string[] mappedEntitiesNames = configuration.Mapping.Select(m => m.EntityAreaName).ToArray();

        foreach (RainArea area in areasSavedAsTableTimeseries)
        {
            // A table-stored area without a 'Raw Rain' attachment stops the whole conversion.
            KeyValueTableTimeSeries rawRainTimeSeries = area.GetAttachedEntity<AttachedEntityMapping<KeyValueTableTimeSeries>>("Raw Rain")?.Entity;
            if (rawRainTimeSeries == null)
            {
                throw new NotSupportedException($"Error while converting standard boundaries conditions. Optimized raw rain time series not found for area '{area.Name}'.");
            }

            // Samples stamped before start are filtered out after the query.
            IEnumerable<DataSample<TableField>> timeSeriesSamples = rawRainTimeSeries.GetBestDataSamples(start, end, true).Where(ds => ds.Time >= start);
            // Each area's groups are added into the combined dictionary.
            dataSamplesFromOptimizedStorageGroupByAreaName.AddRange(GetMappedDataSamplesGroupByAreaName(timeSeriesSamples, mappedEntitiesNames));
        }

        return dataSamplesFromOptimizedStorageGroupByAreaName;
    }

    /// <summary>
    /// Reads rows as [entity GUID, value]. Rows with fewer than two columns, an unparseable GUID,
    /// or an entity that is unresolved or not mapped are skipped. Example: a row for mapped entity
    /// 'North' with value '2.5' adds (sample time, 2.5) to result['North'].
    /// </summary>
    private Dictionary<string, List<DataSample<double>>> GetMappedDataSamplesGroupByAreaName(IEnumerable<DataSample<TableField>> dataSamples, string[] mappedEntitiesNames)
    {
        Dictionary<string, List<DataSample<double>>> result = new Dictionary<string, List<DataSample<double>>>();

        foreach (DataSample<TableField> dataSample in dataSamples)
        {
            foreach (TableFieldRow row in dataSample.Value.Rows)
            {
                if (row.ColumnRawData.Length < 2) // skip corrupted data
                {
                    continue;
                }

                if (!Guid.TryParse(row.ColumnRawData[0].ToString(), out Guid id))
                {
                    continue;
                }

                EntityMappingState entityMappingState = GetEntityMappingState(id, mappedEntitiesNames);
                if (entityMappingState?.IsMapped != true)
                {
                    continue;
                }

                double value = System.Convert.ToDouble(row.ColumnRawData[1].ToString());
                DataSample<double> convertedDataSample = DataSampleHelper.CreateRaw(dataSample.Time, value, true, DataSampleQuality.Unknown);

                // Creates the list for an entity name on first use, so samples keep row order
                // within each name.
                result.TryGetValue(entityMappingState.EntityName, out List<DataSample<double>> dataSamplesByEntityName);
                if (dataSamplesByEntityName == null)
                {
                    dataSamplesByEntityName = new List<DataSample<double>>();
                    result.Add(entityMappingState.EntityName, dataSamplesByEntityName);
                }

                dataSamplesByEntityName.Add(convertedDataSample);
            }
        }

        return result;
    }

    /// <summary>
    /// A cache hit returns a new state object whose flag is tested against the current names, so
    /// the cached flag never leaks out. A null result means the GUID has no named entity.
    /// </summary>
    private EntityMappingState GetEntityMappingState(Guid id, IEnumerable<string> mappedEntitiesNames)
    {
        if (entityMappingStates.TryGetValue(id, out EntityMappingState entityMappingState))
        {
            return entityMappingState == null ? null : new EntityMappingState { EntityName = entityMappingState.EntityName, IsMapped = mappedEntitiesNames.Contains(entityMappingState.EntityName) };
        }

        EntityBase entity = entityStore.GetEntityIfExists(id);
        // Unknown or unnamed entities are cached as null, so later rows with the same GUID skip
        // the store.
        if (entity is null || string.IsNullOrWhiteSpace(entity.Name))
        {
            entityMappingStates.Add(id, null);
            return null;
        }

        // Scans every entity resolved so far on this instance, across all configurations, with a
        // case-sensitive comparison. A second GUID with an already cached name throws, even for a
        // different configuration.
        if (entityMappingStates.Any(e => e.Value?.EntityName == entity.Name))
        {
            throw new InvalidOperationException($"Error when converting standard rain boundaries conditions from optimized time series. Multiple entities have been found with the same name '{entity.Name}'");
        }

        entityMappingState = new EntityMappingState { EntityName = entity.Name, IsMapped = mappedEntitiesNames.Contains(entity.Name) };
        entityMappingStates.Add(id, entityMappingState);
        return entityMappingState;
    }

    /// <summary>
    /// The mapping entries drive the output, so each entry yields exactly one input or the call
    /// throws. Area names are matched ignoring case and must be unique under that match, or
    /// SingleOrDefault throws.
    /// </summary>
    private IEnumerable<HydraulicModelStandardRainBoundariesInput> GetCatchmentsBoundariesInput(RainBoundaryConfiguration configuration,
                                                                                                DateTime start,
                                                                                                DateTime end,
                                                                                                IReadOnlyList<RainArea> areas,
                                                                                                Dictionary<string, List<DataSample<double>>> dataSamplesFromOptimizedStorageGroupByAreaName)
    {
        List<HydraulicModelStandardRainBoundariesInput> convertedBoundaryConditions = new List<HydraulicModelStandardRainBoundariesInput>();

        foreach (RainBoundaryConfigurationAreaMapping mapping in configuration.Mapping)
        {
            RainArea entityArea = areas.SingleOrDefault(c => mapping.EntityAreaName.Equals(c.Name, StringComparison.OrdinalIgnoreCase));
            if (entityArea == null)
            {
                throw new NotSupportedException(HydraulicResourcesUI.AreaCanNotBeNullInRainBoundaryConfiguration.FormatInvariantCulture(configuration.Name));
            }

            // Table-stored areas take their pre-grouped samples; an area with no grouped rows
            // still gets an input with an empty sample array.
            if (entityArea.IsParentSavedAsTableTimeseries(entityStore))
            {
                // The dictionary key is compared with the default case-sensitive comparer, so the
                // mapping name must match the entity name exactly.
                if (dataSamplesFromOptimizedStorageGroupByAreaName.TryGetValue(mapping.EntityAreaName, out List<DataSample<double>> dataSampleList))
                {
                    convertedBoundaryConditions.Add(new HydraulicModelStandardRainBoundariesInput(mapping.CatchmentId, configuration.Id, dataSampleList.ToArray()));
                }
                else
                {
                    convertedBoundaryConditions.Add(new HydraulicModelStandardRainBoundariesInput(mapping.CatchmentId, configuration.Id, Array.Empty<DataSample<double>>()));
                }
            }
            else
            {
                // Every other area must have its own raw rain series. The series is queried over
                // the window, and samples before start are dropped.
                ScalarTimeSeries rawRainTimeSeries = entityArea.GetRawRainTimeSeries();
                if (rawRainTimeSeries == null)
                {
                    throw new NotSupportedException(HydraulicResourcesUI.RawRainTimeSeriesIsNull.FormatInvariantCulture(entityArea.Name));
                }

                DataSample<double>[] dataSamples = rawRainTimeSeries.GetBestDataSamples(start, end, true).Where(ds => ds.Time >= start).ToArray();
                convertedBoundaryConditions.Add(new HydraulicModelStandardRainBoundariesInput(mapping.CatchmentId, configuration.Id, dataSamples));
            }
        }

        return convertedBoundaryConditions;
    }

    /// <summary>
    /// Pairs a resolved entity name with whether the configuration being converted maps that name.
    /// </summary>
    private class EntityMappingState
    {
        public string EntityName { get; set; }

        public bool IsMapped { get; set; }
    }
}
