/*
 * Serves HTTP endpoints for a hydraulic thematic map under one route prefix, and callers need the
 * ViewData grant. Each action resolves a map view configuration from the entity store using a path
 * segment that can be a GUID id or a mnemonic, and it answers 400 when nothing matches. The
 * features endpoint reports the view's time series, the aggregations a client may request and the
 * maximum query interval. The model endpoint returns link geometry. The data endpoint checks the
 * requested period against that interval, passes the query to the injected data service and traces
 * how long the call took.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
    [Route("api/hydraulic/thematicmaps")]
    [NewtonsoftJsonConvention]
    [ApiExplorerSettings(GroupName = "UrbanDrainage")]
    [Grant("ViewData")]
    public class ThematicMapController : ControllerBase
    {
        /// <summary>
        /// Static, so one trace source is shared by every controller instance.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        private readonly IExecutionEntityStore entityStore;
        private readonly IThematicMapQueryDataService thematicMapQueryDataService;

        /// <summary>
        /// Both dependencies are checked through WebServiceValidationHelper before they are stored.
        /// </summary>
        public ThematicMapController(IExecutionEntityStore entityStore, IThematicMapQueryDataService thematicMapQueryDataService)
        {
            WebServiceValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            WebServiceValidationHelper.IsNotNull(thematicMapQueryDataService, nameof(thematicMapQueryDataService));
            this.entityStore = entityStore;
            this.thematicMapQueryDataService = thematicMapQueryDataService;
        }

        [HttpGet]
        [Route("features/{view}")]
        public ActionResult<HydraulicModelDataQueryCapabilities> GetFeatures(string view)
        {
            WebServiceValidationHelper.IsNotNullOrWhiteSpace(view, nameof(view));

            HydraulicModelMapViewConfiguration mapView = GetHydraulicModelMapViewConfiguration(view);
            if (mapView is null)
            {
                return BadRequest($"Hydraulic model view configuration {view} not found");
            }

            // The aggregation list is fixed and does not depend on the view. None is included so
            // clients can request raw per-time-step values instead of one aggregate per link.
            HydraulicModelDataAggregationDescription[] supportedAggregations = new[]{
                new HydraulicModelDataAggregationDescription(HydraulicModelDataAggregation.Avg, HydraulicResourcesUI.Average),
                new HydraulicModelDataAggregationDescription(HydraulicModelDataAggregation.Min, HydraulicResourcesUI.Minimum),
                new HydraulicModelDataAggregationDescription(HydraulicModelDataAggregation.Max, HydraulicResourcesUI.Maximum),
                new HydraulicModelDataAggregationDescription(HydraulicModelDataAggregation.None, HydraulicResourcesUI.None)
            };

            return new HydraulicModelDataQueryCapabilities
            {
                TimeSeries = mapView.TimeSeries.Select(ts => new HydraulicModelDataQueryCapabilitiesTimeSeries(ts)).ToArray(),
                SupportedAggregations = supportedAggregations,
                MaximumQueryInterval = mapView.MaximumQueryInterval,
            };
        }

        [HttpGet]
        [Route("model/{view}")]
        public ActionResult<HydraulicModelLink[]> GetModelStructure(string view)
        {
            WebServiceValidationHelper.IsNotNullOrWhiteSpace(view, nameof(view));

            HydraulicModelMapViewConfiguration mapView = GetHydraulicModelMapViewConfiguration(view);
            if (mapView is null)
            {
                return BadRequest($"Hydraulic model view configuration {view} not found");
            }

            // Links that lack either end node are dropped because each returned link is drawn from
            // its upstream node location to its downstream node location. The data service applies
            // the same filter when it assigns results, so data links line up with this geometry.
            HydraulicModelLink[] links = mapView.Model.ModelStructure
                                                      .GetAllLinks()
                                                      .Where(l => l.DownstreamNode != null && l.UpstreamNode != null)
                                                      .Select(l => new HydraulicModelLink(l.Id, l.UpstreamNode.Location, l.DownstreamNode.Location))
                                                      .ToArray();
            return links;
        }

        [HttpPost]
        [Route("data/{view}")]
        public ActionResult<HydraulicModelMapData> GetModelData(string view, [FromBody] HydraulicModelMapQuery query)
        {
            WebServiceValidationHelper.IsNotNullOrWhiteSpace(view, nameof(view));
            WebServiceValidationHelper.IsNotNull(query, nameof(query));

            HydraulicModelMapViewConfiguration mapView = GetHydraulicModelMapViewConfiguration(view);
            if (mapView is null)
            {
                return BadRequest($"Hydraulic model view configuration {view} not found");
            }

            // The period is EndTime minus StartTime, and only a longer period is rejected. For
            // example, with a one-day interval, a query from midnight to the next midnight is
            // accepted.
            if (query.EndTime - query.StartTime > mapView.MaximumQueryInterval)
            {
                return BadRequest($"The query period exceed the maximum allowed {mapView.MaximumQueryInterval}");
            }

            // The stopwatch covers only the data service call, not the validation above it.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            HydraulicModelMapData data = thematicMapQueryDataService.GetData(mapView, query);

            sw.Stop();
            TraceSource.TraceVerbose($"Hydraulic model query executed in {sw.ElapsedMilliseconds}ms");
            return data;
        }

        /// <summary>
        /// Text that parses as a GUID is matched only against Id, so such text is never tried as a
        /// mnemonic. Any other text is matched against Mnemonic ignoring case. The first match
        /// wins, and null is returned when nothing matches.
        /// </summary>
        private HydraulicModelMapViewConfiguration GetHydraulicModelMapViewConfiguration(string view)
        {
            if (Guid.TryParse(view, out Guid id))
            {
                return entityStore.Entities.OfType<HydraulicModelMapViewConfiguration>().FirstOrDefault(e => e.Id == id);
            }
            else
            {
                return entityStore.Entities
                                  .OfType<HydraulicModelMapViewConfiguration>()
                                  .FirstOrDefault(e => e.Mnemonic.Equals(view, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
