/*
 * Turns a read context into a HydraulicReadResultQuery by choosing, per result type, which nodes,
 * links and catchments to read. Build first aborts if any model scalar source names an object that
 * cannot carry its variable. It then builds flow, opening percentage, gate position, speed,
 * volume, water level, rainfall rate and capacity elements, then one per pollutant source, in that
 * order, keeping only non-empty ones. Each helper unions model-wide selections, driven by save
 * options, equipment links or branch links, with objects named by matching sources, and applies
 * Distinct before adding because elements reject repeated Ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicReadResultQueryBuilder
    {
        /// <summary>
        /// Speed and water level go through BuildQueryElement like flow, each with its own save
        /// flags and sources; volume ignores the save options; rainfall rate takes every catchment
        /// and capacity every link, so those two are non-empty whenever the model has any.
        /// </summary>
        public HydraulicReadResultQuery Build(ReadResultQueryBuilderContext context)
        {
            ValidationHelper.IsNotNull(context.Model);
            ValidationHelper.IsNotNullOrWhiteSpace(context.RunDirectory);
            ValidationHelper.IsUtcDateTime(context.Start);
            ValidationHelper.IsUtcDateTime(context.End);
            ValidationHelper.IsUtcDateTime(context.ForecastTime);
            ValidationHelper.IsGreaterThan(context.End, context.Start);

            var query = new HydraulicReadResultQuery(context.Start, context.End, context.ForecastTime, context.RunDirectory, context.Model);
            var modelSaveOptions = context.Model.SaveOptions;
            var nodes = context.Model.ModelStructure.GetAllNodes();
            var links = context.Model.ModelStructure.GetAllLinks();
            var catchments = context.Model.ModelStructure.GetAllCatchments();
            // Deferred LINQ query, re-run each time a helper enumerates it.
            var linkEquipments = links.Where(l => l.IsEquipment);
            // Keeps each model link whose Id appears in some branch's LinksConfiguration; a link
            // listed by two branches comes out twice, and the helpers' Distinct calls remove the
            // repeat.
            var branchesLinks = links.Join(context.Model.Branches.SelectMany(b => b.LinksConfiguration), l => l.Id, b => b, (l, _) => l);

            // check model scalar datasource are valid
            foreach (var modelSource in context.ModelScalarSources)
            {
                // A single invalid source aborts the build, reporting its ModelIdentifier, before
                // any element is added.
                if (!IsValidModelScalarDataSources(modelSource, context.Model.ModelStructure))
                {
                    throw new InvalidOperationException($"Invalid model scalar data Source : {modelSource.ModelIdentifier}");
                }
            }

            // With the model-wide flag on every link is read, otherwise branch links if their flag
            // is on plus equipment links; links and nodes named by flow sources are added, and
            // every catchment is added whatever the flags.
            query.AddElementIfNotEmpty(BuildQueryElement(modelSaveOptions.ModelResultOption.SaveFlowResults
                                        , modelSaveOptions.BranchResultOption.SaveFlowResults
                                        , HydraulicModelResultType.Flow
                                        , nodes
                                        , links
                                        , catchments
                                        , linkEquipments
                                        , branchesLinks
                                        , GetModelScalarSourcesLinks(context, HydraulicModelScalarDataSourceVariable.Flow)
                                        , GetModelScalarSourcesNodes(context, HydraulicModelScalarDataSourceVariable.Flow)));

            // GetLinks runs here without a ContainsLink filter because the validation loop has
            // already required each opening or gate source to name an existing link whose first
            // match is a valve.
            var modelScalarSourcesLinkForPercentageOpening = context.ModelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.OpeningPercentage)
                                                              .SelectMany(s => context.Model.ModelStructure.GetLinks(s.ModelIdentifier));
            query.AddElementIfNotEmpty(BuildGateQueryElement(linkEquipments, modelScalarSourcesLinkForPercentageOpening, HydraulicModelResultType.OpeningPercentage));

            var modelScalarSourcesLinkForGatePosition = context.ModelScalarSources.Where(s => s.ResultType == HydraulicModelScalarDataSourceVariable.GatePosition)
                                                              .SelectMany(s => context.Model.ModelStructure.GetLinks(s.ModelIdentifier));
            // Both gate elements contain every equipment valve, so they are non-empty whenever the
            // model has one, even with no scalar sources.
            query.AddElementIfNotEmpty(BuildGateQueryElement(linkEquipments, modelScalarSourcesLinkForGatePosition, HydraulicModelResultType.GatePosition));

            // speed
            query.AddElementIfNotEmpty(BuildQueryElement(modelSaveOptions.ModelResultOption.SaveSpeedResults
                                        , modelSaveOptions.BranchResultOption.SaveSpeedResults
                                        , HydraulicModelResultType.Speed
                                        , nodes
                                        , links
                                        , catchments
                                        , linkEquipments
                                        , branchesLinks
                                        , GetModelScalarSourcesLinks(context, HydraulicModelScalarDataSourceVariable.Speed)
                                        , GetModelScalarSourcesNodes(context, HydraulicModelScalarDataSourceVariable.Speed)));

            // volume
            query.AddElementIfNotEmpty(BuildVolumeQueryElement(nodes
                                        , branchesLinks
                                        , GetModelScalarSourcesLinks(context, HydraulicModelScalarDataSourceVariable.Volume)
                                        , GetModelScalarSourcesNodes(context, HydraulicModelScalarDataSourceVariable.Volume)));

            // water level
            query.AddElementIfNotEmpty(BuildQueryElement(modelSaveOptions.ModelResultOption.SaveLevelResults
                                        , modelSaveOptions.BranchResultOption.SaveLevelResults
                                        , HydraulicModelResultType.WaterLevel
                                        , nodes
                                        , links
                                        , catchments
                                        , linkEquipments
                                        , branchesLinks
                                        , GetModelScalarSourcesLinks(context, HydraulicModelScalarDataSourceVariable.Level)
                                        , GetModelScalarSourcesNodes(context, HydraulicModelScalarDataSourceVariable.Level)));

            // rainfall rate
            query.AddElementIfNotEmpty(BuildRainfallRateQueryElement(catchments));

            // capacity
            query.AddElementIfNotEmpty(BuildCapacityQueryElement(links));

            // pollutants
            foreach (var pollutantSource in context.ModelScalarSources.Where(m => m.ResultType == HydraulicModelScalarDataSourceVariable.Pollutant))
            {
                // Each pollutant source yields its own element holding every node, link and
                // catchment, whatever its ModelIdentifier; two sources with the same pollutant
                // name give two elements because this path does not merge.
                query.AddElementIfNotEmpty(BuildPollutantQueryElement(pollutantSource.PollutantName, nodes, links, catchments));
            }

            return query;
        }

        /// <summary>
        /// Takes every node, link and catchment, each collection skipped if null, with Distinct
        /// removing repeats before the duplicate-Id check.
        /// </summary>
        private HydraulicReadResultElement BuildPollutantQueryElement(string pollutantName, IReadOnlyCollection<Node> nodes, IReadOnlyCollection<Link> links, IReadOnlyCollection<Catchment> catchments)
        {
            var elementQuery = new HydraulicReadResultElement(HydraulicModelResultType.Pollutant, pollutantName);

            if (nodes != null)
            {
                elementQuery.AddNodes(nodes.Distinct());
            }

            if (links != null)
            {
                elementQuery.AddLinks(links.Distinct());
            }

            if (catchments != null)
            {
                elementQuery.AddCatchments(catchments.Distinct());
            }

            return elementQuery;
        }

        /// <summary>
        /// Gate variables need a link whose first match from GetLinks is a valve, speed and
        /// capacity need a link, rainfall rate a catchment, and flow, level, volume and pollutant
        /// any link, node or catchment; any other variable returns false.
        /// </summary>
        internal bool IsValidModelScalarDataSources(HydraulicModelScalarDataSource source, HydraulicModelStructure modelStructure)
        {
            ValidationHelper.IsNotNull(source);
            ValidationHelper.IsNotNull(modelStructure);
            if (source.ResultType == HydraulicModelScalarDataSourceVariable.OpeningPercentage || source.ResultType == HydraulicModelScalarDataSourceVariable.GatePosition)
            {
                // && short-circuits, so First runs only when the link exists; if one identifier
                // matches several links only the first one's type is checked.
                return modelStructure.ContainsLink(source.ModelIdentifier) && (modelStructure.GetLinks(source.ModelIdentifier).First()).Type == LinkType.Valve;
            }

            if (source.ResultType == HydraulicModelScalarDataSourceVariable.Speed)
            {
                return modelStructure.ContainsLink(source.ModelIdentifier);
            }

            if (source.ResultType == HydraulicModelScalarDataSourceVariable.Flow
                || source.ResultType == HydraulicModelScalarDataSourceVariable.Level
                || source.ResultType == HydraulicModelScalarDataSourceVariable.Volume)
            {
                return modelStructure.ContainsLink(source.ModelIdentifier) ||
                    modelStructure.ContainsNode(source.ModelIdentifier) ||
                    modelStructure.ContainsCatchment(source.ModelIdentifier);
            }

            if (source.ResultType == HydraulicModelScalarDataSourceVariable.RainfallRate)
            {
                return modelStructure.ContainsCatchment(source.ModelIdentifier);
            }

            if (source.ResultType == HydraulicModelScalarDataSourceVariable.Capacity)
            {
                return modelStructure.ContainsLink(source.ModelIdentifier);
            }

            if (source.ResultType == HydraulicModelScalarDataSourceVariable.Pollutant)
            {
                return modelStructure.ContainsLink(source.ModelIdentifier) ||
                    modelStructure.ContainsNode(source.ModelIdentifier) ||
                    modelStructure.ContainsCatchment(source.ModelIdentifier);
            }

            return false;
        }

        /// <summary>
        /// Example: with the model flag off, the branch flag on, three branch links and two
        /// equipment links of which one is also a branch link, five entries are collected and
        /// Distinct leaves four links.
        /// </summary>
        internal HydraulicReadResultElement BuildQueryElement(bool modelSaveOption
                                                                , bool branchSaveOption
                                                                , HydraulicModelResultType resultType
                                                                , IReadOnlyCollection<Node> nodes
                                                                , IReadOnlyCollection<Link> links
                                                                , IReadOnlyCollection<Catchment> catchments
                                                                , IEnumerable<Link> linkEquipments
                                                                , IEnumerable<Link> branchesLinks
                                                                , IEnumerable<Link> modelSourcesLinks
                                                                , IEnumerable<Node> modelSourcesNodes)
        {
            ValidationHelper.IsNotNull(nodes);
            ValidationHelper.IsNotNull(links);
            ValidationHelper.IsNotNull(catchments);
            ValidationHelper.IsNotNull(linkEquipments);
            ValidationHelper.IsNotNull(branchesLinks);
            ValidationHelper.AllItemsAreNotNull(nodes);
            ValidationHelper.AllItemsAreNotNull(links);
            ValidationHelper.AllItemsAreNotNull(linkEquipments);
            ValidationHelper.AllItemsAreNotNull(branchesLinks);

            var selectedLinks = new List<Link>();
            // When the model-wide flag is on, branch and equipment selections are not added, since
            // every link is already present.
            if (modelSaveOption)
            {
                selectedLinks.AddRange(links);
            }
            else
            {
                if (branchSaveOption)
                {
                    selectedLinks.AddRange(branchesLinks);
                }

                selectedLinks.AddRange(linkEquipments);
            }

            var element = new HydraulicReadResultElement(resultType);
            // Water level reads nodes instead of catchments: storage tanks, sourced nodes and both
            // end nodes of every selected link.
            if (resultType == HydraulicModelResultType.WaterLevel)
            {
                var selectedNodes = new List<Node>();
                selectedNodes.AddRange(nodes.Where(n => n.Type == NodeType.StorageTank));
                selectedNodes.AddRange(modelSourcesNodes);

                // Sourced links are added before end nodes are collected, so their end nodes are
                // read too.
                selectedLinks.AddRange(modelSourcesLinks);

                // A node shared by two links, or upstream of one and downstream of another, would
                // reach AddNodes twice without the Distinct at the add call.
                selectedNodes.AddRange(selectedLinks.SelectNonNull(l => l.UpstreamNode).Distinct());
                selectedNodes.AddRange(selectedLinks.SelectNonNull(l => l.DownstreamNode).Distinct());

                element.AddLinks(selectedLinks.Distinct());
                element.AddNodes(selectedNodes.Distinct());
            }
            else
            {
                // For flow and speed, nodes come only from sources, and every catchment is added
                // whatever the flags.
                selectedLinks.AddRange(modelSourcesLinks);
                element.AddLinks(selectedLinks.Distinct());
                element.AddNodes(modelSourcesNodes.Distinct());
                element.AddCatchments(catchments.Distinct());
            }

            return element;
        }

        /// <summary>
        /// Ignores the save options and reads no nodes or catchments: sourced links plus every
        /// equipment link of type Valve.
        /// </summary>
        internal HydraulicReadResultElement BuildGateQueryElement(IEnumerable<Link> linkEquipments, IEnumerable<Link> modelSourcesLinks, HydraulicModelResultType resultType)
        {
            ValidationHelper.IsNotNull(linkEquipments);
            ValidationHelper.AllItemsAreNotNull(linkEquipments);

            var element = new HydraulicReadResultElement(resultType);
            var selectedLinks = new List<Link>();
            selectedLinks.AddRange(modelSourcesLinks);
            selectedLinks.AddRange(linkEquipments.Where(l => l.Type == LinkType.Valve));

            element.AddLinks(selectedLinks.Distinct());
            return element;
        }

        /// <summary>
        /// Takes storage tank nodes, end nodes of branch links and sourced nodes, plus branch links
        /// and sourced links, without regard to save options; a node joining two branch links
        /// appears twice until Distinct.
        /// </summary>
        internal HydraulicReadResultElement BuildVolumeQueryElement(IEnumerable<Node> nodes, IEnumerable<Link> branchesLinks, IEnumerable<Link> modelSourcesLinks, IEnumerable<Node> modelSourcesNodes)
        {
            ValidationHelper.IsNotNull(nodes);
            ValidationHelper.IsNotNull(branchesLinks);
            ValidationHelper.AllItemsAreNotNull(nodes);
            ValidationHelper.AllItemsAreNotNull(branchesLinks);

            List<Node> selectedNodes = new List<Node>();
            selectedNodes.AddRange(nodes.Where(n => n.Type == NodeType.StorageTank));
            selectedNodes.AddRange(branchesLinks.SelectNonNull(b => b.UpstreamNode));
            selectedNodes.AddRange(branchesLinks.SelectNonNull(b => b.DownstreamNode));
            selectedNodes.AddRange(modelSourcesNodes);

            List<Link> selectedLinks = new List<Link>();
            selectedLinks.AddRange(branchesLinks);
            selectedLinks.AddRange(modelSourcesLinks);

            HydraulicReadResultElement element = new HydraulicReadResultElement(HydraulicModelResultType.Volume);
            element.AddNodes(selectedNodes.Distinct());
            element.AddLinks(selectedLinks.Distinct());
            return element;
        }

        /// <summary>
        /// Every catchment of the model, without regard to scalar sources or save options.
        /// </summary>
        internal HydraulicReadResultElement BuildRainfallRateQueryElement(IEnumerable<Catchment> catchments)
        {
            ValidationHelper.IsNotNull(catchments);
            ValidationHelper.AllItemsAreNotNull(catchments);

            var element = new HydraulicReadResultElement(HydraulicModelResultType.RainfallRate);
            element.AddCatchments(catchments.Distinct());
            return element;
        }

        /// <summary>
        /// Every link of the model; capacity sources are validated by Build but add nothing here.
        /// </summary>
        internal HydraulicReadResultElement BuildCapacityQueryElement(IEnumerable<Link> links)
        {
            ValidationHelper.IsNotNull(links);
            ValidationHelper.AllItemsAreNotNull(links);

            var element = new HydraulicReadResultElement(HydraulicModelResultType.Capacity);
            element.AddLinks(links.Distinct());
            return element;
        }

        /// <summary>
        /// Only sources whose identifier names a link are expanded, and one identifier may expand
        /// to several links; the result is deferred and evaluated when a builder enumerates it.
        /// </summary>
        internal IEnumerable<Link> GetModelScalarSourcesLinks(ReadResultQueryBuilderContext context, HydraulicModelScalarDataSourceVariable resultType)
        {
            return context.ModelScalarSources.Where(s => s.ResultType == resultType && context.Model.ModelStructure.ContainsLink(s.ModelIdentifier))
                                                                                .SelectMany(s => context.Model.ModelStructure.GetLinks(s.ModelIdentifier));
        }

        /// <summary>
        /// Catchment-only identifiers match neither this nor the link lookup, so such sources
        /// select nothing by themselves.
        /// </summary>
        internal IEnumerable<Node> GetModelScalarSourcesNodes(ReadResultQueryBuilderContext context, HydraulicModelScalarDataSourceVariable resultType)
        {
            return context.ModelScalarSources.Where(s => s.ResultType == resultType && context.Model.ModelStructure.ContainsNode(s.ModelIdentifier))
                                                                                .SelectMany(s => context.Model.ModelStructure.GetNodes(s.ModelIdentifier));
        }
    }
}
