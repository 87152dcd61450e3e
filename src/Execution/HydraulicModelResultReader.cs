/*
 * Turns the output of a finished hydraulic model run into time-series values collected in a
 * HydraulicModelRunResult. Read checks the reading context and collects the model's scalar data
 * sources from the entity store. It then builds a result query, which the run service may extend
 * with extra elements, and has the run service read the results, which it groups by result type.
 * Each group goes to a per-type reader that matches results to storage tanks, valves or equipment
 * links, to branches, to the whole model's links and to scalar sources, and calls the conversion
 * service to build the values. The mandatory-check flag is stored once per Read call and consulted
 * by every model-level series decision during that call.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Holds two injected services and one per-call flag; the flag is overwritten at the start of
    /// each Read and read back by the per-type methods until that call returns.
    /// </summary>
    public class HydraulicModelResultReader : IHydraulicModelResultReader
    {
        #region Fields
        /// <summary>
        /// Builds every time-series value set from raw element results; each per-type reader hands
        /// conversion to it.
        /// </summary>
        private readonly IHydraulicResultConversionService resultConversionService;
        /// <summary>
        /// Source of the scalar time series whose data sources point at this model, and of the
        /// model's equipments and branches.
        /// </summary>
        private readonly IExecutionEntityStore entityStore;
        /// <summary>
        /// Copied from the reading context at the start of Read; when true, model-level series are
        /// converted even if they are null.
        /// </summary>
        private bool areModelSeriesCheckMandatoryForReading;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both dependencies are checked with ValidationHelper before being stored; nothing else is
        /// set up here.
        /// </summary>
        public HydraulicModelResultReader(IHydraulicResultConversionService resultConversionService, IExecutionEntityStore entityStore)
        {
            ValidationHelper.IsNotNull(resultConversionService);
            ValidationHelper.IsNotNull(entityStore);
            this.resultConversionService = resultConversionService;
            this.entityStore = entityStore;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Entry point: checks the context, builds the query, reads and groups the results,
        /// converts each group, then appends extra series from the run service and closes the
        /// progress report.
        /// </summary>
        public HydraulicModelRunResult Read(IHydraulicModelRunService runService, HydraulicModelResultReadingContext context, CancellationToken cancellationToken = default)
        {
            // Every context member used below is checked up front, including Progress, which is
            // only touched at the very end.
            ValidationHelper.IsNotNull(runService);
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(context.Progress);
            ValidationHelper.IsNotNullOrWhiteSpace(context.RunDirectory);
            ValidationHelper.IsNotNull(context.RunStartInfo);
            ValidationHelper.IsNotNull(context.RunConfiguration);
            ValidationHelper.IsNotNull(context.RunConfiguration.Model);

            HydraulicModelRunStartInfo startInfo = context.RunStartInfo;
            string runDirectory = context.RunDirectory;
            RunConfiguration runConfiguration = context.RunConfiguration;
            HydraulicModel model = runConfiguration.Model;
            // Must be set before the per-type readers run, since IsModelSerieToAddToResult reads
            // this field rather than the context.
            areModelSeriesCheckMandatoryForReading = context.AreModelSeriesCheckMandatoryForReading;

            // A missing directory stops reading before any query is built or any results are
            // requested.
            if (!Directory.Exists(runDirectory))
            {
                throw new InvalidOperationException($"Run directory {runDirectory} does not exists.");
            }

            // The Flow, Speed, Volume and water level readers dereference the save options, so a
            // null value is rejected here with a clear message instead.
            HydraulicRunResultSaveOptions saveOptions = model.SaveOptions;
            if (saveOptions == null)
            {
                throw new InvalidOperationException("Model save option cannot be null");
            }

            // Get modelScalarDataSources 
            IEnumerable<HydraulicModelScalarDataSource> modelScalarSources = entityStore.Entities
                .OfType<ScalarTimeSeries>()
                .Select(ts => ts.Source)
                .OfType<HydraulicModelScalarDataSource>()
                .Where(s => s.Model.Id == model.Id);
            // The query above is lazy: it keeps scalar time series whose source is a
            // HydraulicModelScalarDataSource of this model, matched by Id, and it is enumerated
            // again by each per-type reader below. Models that implement
            // IReadableSourcesFilterable can narrow it to sources related to the run's catchments.
            if (model is IReadableSourcesFilterable filterable)
            {
                modelScalarSources = filterable.FilterCatchmentsRelatedSources(runConfiguration, modelScalarSources);
            }

            // The query context carries the run's time window, forecast time and directory, plus
            // the scalar sources, so the builder works from the same source set the readers use
            // later.
            var readResultQueryBuilderContext = new ReadResultQueryBuilderContext(model, startInfo.StartTime, startInfo.EndTime, startInfo.TimeOfForecast, context.RunDirectory);
            readResultQueryBuilderContext.ModelScalarSources.AddRange(modelScalarSources);

            HydraulicReadResultQuery query = GetQuery(model, readResultQueryBuilderContext, runService);

            // Cancellation is checked before the read and again right after it, before any
            // conversion starts.
            cancellationToken.ThrowIfCancellationRequested();

            // Groups results by type. For example, results Flow a, Flow b and Speed c give two
            // groups, and ReadFlow is called once with both flow results. ToLookup also
            // materialises the results, so later passes over the lookup do not call the run
            // service again.
            var resultsPerType = runService.ReadResults(runConfiguration, query)
                .ToLookup(r => r.Type);

            cancellationToken.ThrowIfCancellationRequested();

            // Equipments and branches are fetched once and shared by all groups.
            var equipments = entityStore.GetChildren<ModelEquipment>(model);
            var branches = entityStore.GetChildren<ModelBranch>(model);

            // Every reader appends into this single result object and nothing is removed, so
            // series from different groups accumulate.
            var results = new HydraulicModelRunResult();
            foreach (var resultItem in resultsPerType)
            {
                // Checked before and after each group, so a cancellation stops between groups and
                // the partly filled result is never returned.
                cancellationToken.ThrowIfCancellationRequested();

                ReadResult(model, saveOptions, modelScalarSources, equipments, branches, results, resultItem);

                cancellationToken.ThrowIfCancellationRequested();
            }

            // Receives the whole lookup rather than one group; a null return adds nothing.
            var extraTimeSeries = runService.GetExtraTimeSeriesTimeValues(resultConversionService, model, resultsPerType);
            if (extraTimeSeries != null)
            {
                results.KeyValueTimeSeriesTimeValues.AddRange(extraTimeSeries);
            }

            // Reached only when every step succeeded; an exception or a cancellation leaves the
            // progress report without its end.
            context.Progress.SubTasks.Clear();
            context.Progress.ReportEnd();
            return results;
        }

        /// <summary>
        /// Builds the standard query from the context, then lets the run service add elements of
        /// its own; a null from GetExtraQueriedElement means there are no extras.
        /// </summary>
        private static HydraulicReadResultQuery GetQuery(HydraulicModel model, ReadResultQueryBuilderContext queryContext, IHydraulicModelRunService runService)
        {
            var queryBuilder = new HydraulicReadResultQueryBuilder();
            HydraulicReadResultQuery query = queryBuilder.Build(queryContext);

            var extraQueriedElements = runService.GetExtraQueriedElement(model);
            if (extraQueriedElements != null)
            {
                foreach (var element in extraQueriedElements)
                {
                    query.AddReadResultsToElement(element);
                }
            }

            return query;
        }

        /// <summary>
        /// Resolves a source to the first link that carries its identifier and accepts it only if
        /// that link is a valve; otherwise it throws, naming the expected link type. Used by the
        /// opening-percentage reader.
        /// </summary>
        private static Link GetSourceLink(HydraulicModel model, HydraulicModelScalarDataSource source, LinkType linkType)
        {
            ValidationHelper.IsNotNull(model);
            ValidationHelper.IsNotNull(source);

            Link link = null;
            if (model.ModelStructure.ContainsLink(source.ModelIdentifier))
            {
                link = model.ModelStructure.GetLinks(source.ModelIdentifier).FirstOrDefault();
            }

            if (link == null || link.Type != LinkType.Valve)
            {
                throw new InvalidOperationException($"Invalid model scalar data Source node identifier {source.ModelIdentifier} : should match a {linkType:G} on the model");
            }

            return link;
        }

        /// <summary>
        /// Looks the identifier up as a link first, then as a node, then as a catchment, and
        /// returns the first match of the first kind found, so an identifier shared by a link and a
        /// node resolves to the link. No match throws, which aborts the whole Read.
        /// </summary>
        private static NetworkElement GetSourceNetworkElement(HydraulicModel model, HydraulicModelScalarDataSource source)
        {
            ValidationHelper.IsNotNull(model);
            ValidationHelper.IsNotNull(source);

            if (model.ModelStructure.ContainsLink(source.ModelIdentifier))
            {
                return model.ModelStructure.GetLinks(source.ModelIdentifier).FirstOrDefault();
            }
            else if (model.ModelStructure.ContainsNode(source.ModelIdentifier))
            {
                return model.ModelStructure.GetNodes(source.ModelIdentifier).FirstOrDefault();
            }
            else if (model.ModelStructure.ContainsCatchment(source.ModelIdentifier))
            {
                return model.ModelStructure.GetCatchments(source.ModelIdentifier).FirstOrDefault();
            }

            throw new InvalidOperationException($"Invalid model scalar data Source node identifier {source.ModelIdentifier} : should match a network element of the model");
        }

        /// <summary>
        /// Sends one result-type group to its reader. Types with no case fall through the switch
        /// and are ignored. Gate position, rainfall rate and capacity have no equipment or branch
        /// series and only feed scalar sources of the matching variable.
        /// </summary>
        private void ReadResult(HydraulicModel model, HydraulicRunResultSaveOptions options, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, IEnumerable<ModelEquipment> equipments, IEnumerable<ModelBranch> branches, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results)
        {
            switch (results.Key)
            {
                case HydraulicModelResultType.Flow:
                    ReadFlow(model, options, modelScalarSources, equipments, branches, result, results);
                    break;

                case HydraulicModelResultType.OpeningPercentage:
                    ReadOpeningPercentage(model, modelScalarSources, equipments, result, results);
                    break;

                case HydraulicModelResultType.Speed:
                    ReadSpeed(model, options, modelScalarSources, branches, result, results);
                    break;

                case HydraulicModelResultType.Volume:
                    ReadVolume(model, options, modelScalarSources, equipments, branches, result, results);
                    break;

                case HydraulicModelResultType.WaterLevel:
                    ReadWaterLevel(model, options, modelScalarSources, equipments, branches, result, results);
                    break;
                case HydraulicModelResultType.GatePosition:
                    ReadResultType(model, modelScalarSources, result, results, HydraulicModelScalarDataSourceVariable.GatePosition);
                    break;
                case HydraulicModelResultType.RainfallRate:
                    ReadResultType(model, modelScalarSources, result, results, HydraulicModelScalarDataSourceVariable.RainfallRate);
                    break;
                case HydraulicModelResultType.Capacity:
                    ReadResultType(model, modelScalarSources, result, results, HydraulicModelScalarDataSourceVariable.Capacity);
                    break;
                case HydraulicModelResultType.Pollutant:
                    ReadPollutant(model, modelScalarSources, result, results);
                    break;
            }
        }

        /// <summary>
        /// Converts the whole group once for each scalar source of the given variable; the group is
        /// passed as it is, without filtering by the source's identifier here.
        /// </summary>
        private void ReadResultType(HydraulicModel model, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results, HydraulicModelScalarDataSourceVariable hydraulicModelScalarDataSourceVariable)
        {
            var sources = modelScalarSources.Where(s => s.ResultType == hydraulicModelScalarDataSourceVariable);

            foreach (HydraulicModelScalarDataSource source in sources)
            {
                result.ScalarTimeSeriesTimeValues.Add(resultConversionService.GetModelScalarDataSourceTimeValues(source, GetSourceNetworkElement(model, source), results));
            }
        }

        /// <summary>
        /// Splits pollutant results by name. For example, results named NO3, NO3 and NH4 give the
        /// names NO3 and NH4; a pollutant source for NO3 with identifier X then receives only the
        /// results named NO3 whose ExternalId is X.
        /// </summary>
        private void ReadPollutant(HydraulicModel model, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results)
        {
            var pollutantNames = results.Select(r => r.PollutantName).Distinct();
            // An empty group adds nothing; the distinct-name query above is lazy, so it has not
            // run yet.
            if (!results.Any())
            {
                return;
            }
            foreach (var pollutantName in pollutantNames)
            {
                var sources = modelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.Pollutant && s.PollutantName == pollutantName);
                foreach (HydraulicModelScalarDataSource source in sources)
                {
                    result.ScalarTimeSeriesTimeValues.Add(resultConversionService.GetModelScalarDataSourceTimeValues(source, GetSourceNetworkElement(model, source), results.Where(r => r.PollutantName == source.PollutantName && r.ExternalId == source.ModelIdentifier)));
                }
            }
        }

        /// <summary>
        /// Water level feeds four kinds of output: storage tank equipment series, per-branch level
        /// series, model-wide level and level-percentage series, and level scalar sources.
        /// </summary>
        private void ReadWaterLevel(HydraulicModel model, HydraulicRunResultSaveOptions options, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, IEnumerable<ModelEquipment> equipments, IEnumerable<ModelBranch> branches, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results)
        {
            // Inner join on ExternalId: results with no matching storage tank are dropped, and a
            // tank matched by several results yields one value set per result.
            result.ScalarTimeSeriesTimeValues.AddRange(results.Join(equipments.OfType<ModelStorageTank>(),
                                                                    r => r.ExternalId,
                                                                    e => e.ExternalId,
                                                                    (r, e) => resultConversionService.GetEquipmentTimeSeriesTimeValues(e, r))
                                                             .SelectNonNull());

            // Branch level series go to the key-value list and are built for every branch, but
            // only when branch level saving is on.
            if (options.BranchResultOption.SaveLevelResults)
            {
                result.KeyValueTimeSeriesTimeValues.AddRange(branches.Select(b => resultConversionService.GetLinksTimeSeriesTimeValues(b.Links, b.LevelTimeSeries, results, HydraulicModelResultType.WaterLevel))
                                                                     .SelectNonNull());
            }

            if (options.ModelResultOption.SaveLevelResults)
            {
                // All links, equipment included, are used for the model-wide level series; the
                // array is shared by both conversions below.
                Link[] links = model.ModelStructure.GetAllLinks().ToArray();

                // When the mandatory check is off, a null model series is skipped, not handed to
                // the conversion service.
                if (IsModelSerieToAddToResult(model.LevelTimeSeries))
                {
                    TimeSeriesTimeValues<TableField> timeValues = resultConversionService.GetLinksTimeSeriesTimeValues(links, model.LevelTimeSeries, results, HydraulicModelResultType.WaterLevel);
                    if (timeValues != null)
                    {
                        result.KeyValueTimeSeriesTimeValues.Add(timeValues);
                    }
                }

                if (IsModelSerieToAddToResult(model.LevelPercentageTimeSeries))
                {
                    TimeSeriesTimeValues<TableField> timeValues = resultConversionService.GetLinksLevelPercentageTimeSeriesTimeValues(links, model.LevelPercentageTimeSeries, results);
                    if (timeValues != null)
                    {
                        result.KeyValueTimeSeriesTimeValues.Add(timeValues);
                    }
                }
            }

            // Level sources are converted whatever the save options say.
            var levelSources = modelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.Level);

            foreach (HydraulicModelScalarDataSource source in levelSources)
            {
                result.ScalarTimeSeriesTimeValues.Add(resultConversionService.GetModelScalarDataSourceTimeValues(source, GetSourceNetworkElement(model, source), results));
            }
        }

        /// <summary>
        /// Unlike level, speed and flow, branch volume series are always built, whatever the save
        /// options, and land in the scalar list instead of the key-value list.
        /// </summary>
        private void ReadVolume(HydraulicModel model, HydraulicRunResultSaveOptions options, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, IEnumerable<ModelEquipment> equipments, IEnumerable<ModelBranch> branches, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results)
        {
            result.ScalarTimeSeriesTimeValues.AddRange(results.Join(equipments.OfType<ModelStorageTank>(),
                                                                    r => r.ExternalId,
                                                                    e => e.ExternalId,
                                                                    (r, e) => resultConversionService.GetEquipmentTimeSeriesTimeValues(e, r))
                                                             .SelectNonNull());

            result.ScalarTimeSeriesTimeValues.AddRange(branches.Select(b => resultConversionService.GetLinksVolumeTimeSeriesTimeValues(b.Links, b.VolumeTimeSeries, results))
                                                               .SelectNonNull());

            // Volume sources are resolved and converted before the model-level series and do not
            // depend on the save options.
            var sources = modelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.Volume);

            foreach (HydraulicModelScalarDataSource source in sources)
            {
                result.ScalarTimeSeriesTimeValues.Add(resultConversionService.GetModelScalarDataSourceTimeValues(source, GetSourceNetworkElement(model, source), results));
            }

            if (options.ModelResultOption.SaveVolumeResults)
            {
                // Equipment links are excluded here, unlike the model-wide level, speed and flow
                // series, which use every link.
                Link[] links = model.ModelStructure.GetAllLinks().Where(l => !l.IsEquipment).ToArray();

                if (IsModelSerieToAddToResult(model.VolumeTimeSeries))
                {
                    TimeSeriesTimeValues<TableField> timeValues = resultConversionService.GetLinksTimeSeriesTimeValues(links, model.VolumeTimeSeries, results, HydraulicModelResultType.Volume);
                    if (timeValues != null)
                    {
                        result.KeyValueTimeSeriesTimeValues.Add(timeValues);
                    }
                }

                if (IsModelSerieToAddToResult(model.VolumePercentageTimeSeries))
                {
                    TimeSeriesTimeValues<TableField> timeValues = resultConversionService.GetLinksVolumePercentageTimeSeriesTimeValues(links, model.VolumePercentageTimeSeries, results);
                    if (timeValues != null)
                    {
                        result.KeyValueTimeSeriesTimeValues.Add(timeValues);
                    }
                }
            }
        }

        /// <summary>
        /// Speed has no equipment join: it produces only branch series, the model-wide series and
        /// speed scalar sources.
        /// </summary>
        private void ReadSpeed(HydraulicModel model, HydraulicRunResultSaveOptions options, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, IEnumerable<ModelBranch> branches, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results)
        {
            // Per-branch speed series are built only when branch speed saving is on.
            if (options.BranchResultOption.SaveSpeedResults)
            {
                result.KeyValueTimeSeriesTimeValues.AddRange(branches.Select(b => resultConversionService.GetLinksTimeSeriesTimeValues(b.Links, b.SpeedTimeSeries, results, HydraulicModelResultType.Speed))
                                                                     .SelectNonNull());
            }

            // The model speed series needs both the save option and, unless the check is mandatory,
            // a configured series.
            if (options.ModelResultOption.SaveSpeedResults && IsModelSerieToAddToResult(model.SpeedTimeSeries))
            {
                TimeSeriesTimeValues<TableField> timeValues = resultConversionService.GetLinksTimeSeriesTimeValues(model.ModelStructure.GetAllLinks().ToArray(), model.SpeedTimeSeries, results, HydraulicModelResultType.Speed);
                if (timeValues != null)
                {
                    result.KeyValueTimeSeriesTimeValues.Add(timeValues);
                }
            }

            // Speed sources are converted whatever the save options say.
            var sources = modelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.Speed);

            foreach (HydraulicModelScalarDataSource source in sources)
            {
                result.ScalarTimeSeriesTimeValues.Add(resultConversionService.GetModelScalarDataSourceTimeValues(source, GetSourceNetworkElement(model, source), results));
            }
        }

        /// <summary>
        /// Opening percentage pairs results with valve equipments by ExternalId, then converts each
        /// opening-percentage source against its valve link.
        /// </summary>
        private void ReadOpeningPercentage(HydraulicModel model, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, IEnumerable<ModelEquipment> equipments, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results)
        {
            result.ScalarTimeSeriesTimeValues.AddRange(results.Join(equipments.OfType<ModelValve>(),
                                                                    r => r.ExternalId,
                                                                    e => e.ExternalId,
                                                                    (r, e) => resultConversionService.GetEquipmentTimeSeriesTimeValues(e, r))
                                                       .SelectNonNull());

            var sources = modelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.OpeningPercentage);

            foreach (HydraulicModelScalarDataSource source in sources)
            {
                // GetSourceLink throws unless the source's identifier names a link whose first
                // match is a valve, so a misconfigured source aborts the read.
                result.ScalarTimeSeriesTimeValues.Add(resultConversionService.GetModelScalarDataSourceTimeValues(source, GetSourceLink(model, source, LinkType.Valve), results));
            }
        }

        /// <summary>
        /// Flow pairs results with equipment links, then adds branch and model-wide flow series
        /// according to their save options, then flow scalar sources.
        /// </summary>
        private void ReadFlow(HydraulicModel model, HydraulicRunResultSaveOptions options, IEnumerable<HydraulicModelScalarDataSource> modelScalarSources, IEnumerable<ModelEquipment> equipments, IEnumerable<ModelBranch> branches, HydraulicModelRunResult result, IGrouping<HydraulicModelResultType, HydraulicModelElementResults> results)
        {
            // Same inner join as in the tank readers, but over every ModelEquipmentLink, so
            // results without a matching equipment link are dropped.
            result.ScalarTimeSeriesTimeValues.AddRange(results.Join(equipments.OfType<ModelEquipmentLink>(),
                                                                    r => r.ExternalId,
                                                                    e => e.ExternalId,
                                                                    (r, e) => resultConversionService.GetEquipmentTimeSeriesTimeValues(e, r))
                                                             .SelectNonNull());

            if (options.BranchResultOption.SaveFlowResults)
            {
                result.KeyValueTimeSeriesTimeValues.AddRange(branches.Select(b => resultConversionService.GetLinksTimeSeriesTimeValues(b.Links, b.FlowTimeSeries, results, HydraulicModelResultType.Flow))
                                                                     .SelectNonNull());
            }

            // The model-wide flow series uses all links and needs both the model save option and
            // IsModelSerieToAddToResult.
            if (options.ModelResultOption.SaveFlowResults && IsModelSerieToAddToResult(model.FlowTimeSeries))
            {
                TimeSeriesTimeValues<TableField> timeValues = resultConversionService.GetLinksTimeSeriesTimeValues(model.ModelStructure.GetAllLinks().ToArray(), model.FlowTimeSeries, results, HydraulicModelResultType.Flow);
                if (timeValues != null)
                {
                    result.KeyValueTimeSeriesTimeValues.Add(timeValues);
                }
            }

            // Flow sources are converted whatever the save options say, each against the network
            // element that GetSourceNetworkElement resolves.
            var sources = modelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.Flow);

            foreach (HydraulicModelScalarDataSource source in sources)
            {
                result.ScalarTimeSeriesTimeValues.Add(resultConversionService.GetModelScalarDataSourceTimeValues(source, GetSourceNetworkElement(model, source), results));
            }
        }

        /// <summary>
        /// Returns true when the check is mandatory or the series exists. For example, with the
        /// check off and a null series it returns false, so the series is skipped. With the
        /// check mandatory it returns true even for a null series, whose conversion then throws.
        /// </summary>
        private bool IsModelSerieToAddToResult(KeyValueTableTimeSeries serie)
        {
            return areModelSeriesCheckMandatoryForReading || serie != null;
        }
        #endregion Methods
    }
}
