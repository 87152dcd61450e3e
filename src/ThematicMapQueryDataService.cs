/*
 * Builds thematic map data for a hydraulic model from one key-value table time series. GetData
 * picks the view time series that the query names and loads samples for the query period according
 * to the requested sample type. It spreads each sample's table rows onto the model links by link
 * id or node id, and it can collapse each link's values into one aggregate. It then formats the
 * values for display and works out the value range and color scale. LinkAssignationContext holds
 * the lookup tables used for that spreading and owns the LinkResult objects that collect values
 * per sample index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class ThematicMapQueryDataService : IThematicMapQueryDataService
    {
        private readonly IExecutionEntityStore entityStore;

        public ThematicMapQueryDataService(IExecutionEntityStore entityStore)
        {
            WebServiceValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            this.entityStore = entityStore;
        }

        public HydraulicModelMapData GetData(HydraulicModelMapViewConfiguration viewConfiguration, HydraulicModelMapQuery query)
        {
            WebServiceValidationHelper.IsNotNull(viewConfiguration, nameof(viewConfiguration));
            WebServiceValidationHelper.IsNotNull(query, nameof(query));

            // Throws NotSupportedException when the query gives no time series id or when the id
            // is not part of the view.
            HydraulicModelMapViewTimeSeriesConfiguration viewTimeSeries = GetTimeSeries(viewConfiguration, query);

            KeyValueTableTimeSeries timeSeries = viewTimeSeries.TimeSeries;
            DataSample<TableField>[] dataSamples = LoadDataSamples(query, timeSeries);
            // Creates one time step per loaded sample, in the order the samples were returned. The
            // value slots in each LinkResult use the same index.
            HydraulicModelTimeStep[] timeSteps = dataSamples.Select(ds => new HydraulicModelTimeStep(ds)).ToArray();

            LinkResult[] linkResults = AssignResultsToLinks(viewConfiguration.Model, dataSamples);
            // With an aggregation, each link keeps one value and the time steps collapse to a
            // single step at the query start, so the count of steps still matches the count of
            // values per link.
            if (query.Aggregation != HydraulicModelDataAggregation.None)
            {
                AggregateResults(query.Aggregation, linkResults);
                timeSteps = new HydraulicModelTimeStep[] { new HydraulicModelTimeStep(query.StartTime) };
            }

            HydraulicModelMapData result = new HydraulicModelMapData
            {
                TimeSteps = timeSteps
            };
            result.Links = ScaleAndFormatResults(timeSeries.Quantity, linkResults);
            // The configured bounds pass through the same quantity as the link values, so both are
            // expressed on the same display scale.
            result.MinimumValue = timeSeries.Quantity.ScaleToDisplayUnit(viewTimeSeries.Minimum);
            result.MaximumValue = timeSeries.Quantity.ScaleToDisplayUnit(viewTimeSeries.Maximum);

            // Auto range replaces the configured bounds with the smallest and largest values
            // across all links and time steps. When there are no links, the configured bounds
            // remain.
            if (viewTimeSeries.AutoRange && result.Links.Length > 0)
            {
                result.MinimumValue = result.Links.SelectMany(l => l.Data).Min(d => d.Value);
                result.MaximumValue = result.Links.SelectMany(l => l.Data).Max(d => d.Value);
            }

            result.ColorScale = ColorScaleCalculator.ComputeColorScale(viewTimeSeries.ColorScale, result.MinimumValue, result.MaximumValue);

            return result;
        }

        private static HydraulicModelMapLinkData[] ScaleAndFormatResults(Quantity quantity, LinkResult[] links)
        {
            List<HydraulicModelMapLinkData> result = new List<HydraulicModelMapLinkData>();

            foreach (LinkResult link in links)
            {
                // Each value is formatted with the series quantity and keeps its position, so
                // entry i still corresponds to time step i.
                ClientFormattedDoubleValue[] resultFormatted = link.Results.Select(result => ClientFormattedDoubleValue.Create(result, quantity)).ToArray();
                result.AddRange(new HydraulicModelMapLinkData(link.Link, resultFormatted));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Only lookup by time series id is implemented. The first view time series whose series id
        /// matches is returned, and entries without a series are skipped by the null-conditional
        /// access.
        /// </summary>
        private HydraulicModelMapViewTimeSeriesConfiguration GetTimeSeries(HydraulicModelMapViewConfiguration viewConfiguration, HydraulicModelMapQuery query)
        {
            if (query.TimeSeriesId != null)
            {
                HydraulicModelMapViewTimeSeriesConfiguration viewTimeSeries = viewConfiguration.TimeSeries.FirstOrDefault(ts => ts.TimeSeries?.Id == query.TimeSeriesId);
                if (viewTimeSeries is null)
                {
                    throw new NotSupportedException($"Time series '{query.TimeSeriesId}' not found in view {viewConfiguration.Name}");
                }

                return viewTimeSeries;
            }

            throw new NotSupportedException("Query time series using property name is not yet supported");
        }

        /// <summary>
        /// The time-context query time is used only for Forecast, where it selects the last
        /// forecast at that moment. Available and BestAvailable read the period directly, and any
        /// other type throws.
        /// </summary>
        private DataSample<T>[] LoadDataSamples<T>(HydraulicModelMapQuery query, TimeSeriesBase<T> timeSeries)
        {
            DateTime atTime = query.TimeContext.QueryTime;
            DateTime queryStartTime = query.StartTime;
            DateTime queryEndTime = query.EndTime;

            switch (query.DataSamplesType)
            {
                case DataSamplesTypes.Available:
                    return timeSeries.GetDataSamples(queryStartTime, queryEndTime, false);
                case DataSamplesTypes.BestAvailable:
                    return timeSeries.GetBestDataSamples(queryStartTime, queryEndTime, false, true);
                case DataSamplesTypes.Forecast:
                    return timeSeries.GetLastForecastDataSamples(queryStartTime, queryEndTime, atTime);
                default: throw new NotSupportedException("Query type " + query.DataSamplesType.ToString() + " is not supported");
            }
        }

        /// <summary>
        /// In each row, column 0 holds a link or node id and column 1 holds the value. A row that
        /// matches a link id feeds only that link. Otherwise the id is treated as a node id and the
        /// value goes to every link that ends or starts at that node. For example, a row for node
        /// N5 that is the downstream end of links A and B gives both links the value at that sample
        /// index. Rows that match nothing are dropped.
        /// </summary>
        private static LinkResult[] AssignResultsToLinks(HydraulicModel hydraulicModel, DataSample<TableField>[] dataSamples)
        {
            LinkAssignationContext linkContext = new LinkAssignationContext(hydraulicModel.ModelStructure.GetAllLinks(), dataSamples.Length);

            int sampleIndex = 0;
            foreach (DataSample<TableField> dataSample in dataSamples)
            {
                foreach (TableFieldRow row in dataSample.Value.Rows)
                {
                    string linkId = (string)row[0];
                    double? result = row.GetDouble(1);

                    LinkResult link = linkContext.GetLinkFromId(linkId);
                    if (link != null)
                    {
                        link.AddResult(sampleIndex, result);
                    }
                    else
                    {
                        foreach (LinkResult l in linkContext.GetLinksFromUpOrDownStreamId(linkId))
                        {
                            l.AddResult(sampleIndex, row.GetDouble(1));
                        }
                    }
                }
                // The index advances once per sample even when a sample has no rows, which keeps
                // it aligned with the time steps.
                sampleIndex++;
            }

            return linkContext.GetAllResults();
        }

        /// <summary>
        /// Null values are ignored. A link with no non-null values gets a single null result. For
        /// example, values 2, null and 4 with Avg give 3.
        /// </summary>
        private void AggregateResults(HydraulicModelDataAggregation aggregation, LinkResult[] links)
        {
            foreach (LinkResult link in links)
            {
                double?[] values = link.Results.Where(v => v != null).ToArray();
                double? value = null;
                if (values.Length > 0)
                {
                    value = aggregation switch
                    {
                        HydraulicModelDataAggregation.None => null,
                        HydraulicModelDataAggregation.Min => values.Min(),
                        HydraulicModelDataAggregation.Max => values.Max(),
                        HydraulicModelDataAggregation.Avg => values.Average(),
                        _ => throw new NotImplementedException(),
                    };
                }
                link.Results = new double?[] { value };
            }
        }

        /// <summary>
        /// A new context is built for each query from links that have both end nodes, and each
        /// LinkResult is created with the sample count.
        /// </summary>
        class LinkAssignationContext
        {
            private readonly Dictionary<string, LinkResult> linksById;
            private readonly Dictionary<string, string[]> linksByDownstreamNodeId;
            private readonly Dictionary<string, string[]> linksByUpstreamNodeId;

            public LinkAssignationContext(IEnumerable<Link> links, int numberOfSamples)
            {
                LinkResult[] linkResults = links.Where(l => l.DownstreamNode != null && l.UpstreamNode != null)
                                                .Select(l => new LinkResult(l, numberOfSamples))
                                                .ToArray();
                // ToDictionary throws if two kept links share an id.
                this.linksById = linkResults.ToDictionary(l => l.Id, l => l);
                // Maps a node id to the ids of all links at that end of the node. Grouping lets
                // several links share one node.
                this.linksByDownstreamNodeId = linkResults.GroupBy(l => l.DownStreamNodeId).ToDictionary(l => l.Key, b => b.Select(l => l.Id).ToArray());
                this.linksByUpstreamNodeId = linkResults.GroupBy(l => l.UpstreamNodeId).ToDictionary(l => l.Key, d => d.Select(l => l.Id).ToArray());
            }

            public LinkResult GetLinkFromId(string id)
            {
                if (linksById.ContainsKey(id))
                {
                    return linksById[id];
                }
                return null;
            }

            public LinkResult[] GetLinksFromUpOrDownStreamId(string id)
            {
                // Downstream takes precedence. If the id is the downstream node of any link, the
                // upstream map is not consulted, so links that only start at that node get
                // nothing.
                if (linksByDownstreamNodeId.ContainsKey(id))
                {
                    return linksByDownstreamNodeId[id].SelectNonNull(GetLinkFromId).ToArray();
                }
                if (linksByUpstreamNodeId.ContainsKey(id))
                {
                    return linksByUpstreamNodeId[id].SelectNonNull(GetLinkFromId).ToArray();
                }
                return Array.Empty<LinkResult>();
            }

            public LinkResult[] GetAllResults()
            {
                return this.linksById.Values.ToArray();
            }
        }
    }
}
