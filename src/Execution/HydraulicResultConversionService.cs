/*
 * Converts per-element hydraulic model results, each a typed series of time/value pairs keyed by
 * ExternalId, into TimeSeriesTimeValues bound to a destination time series. The scalar methods
 * wrap or sum series into one value per time step. The table methods build one TableField per time
 * step, with one row per element id. They take the time axis from the first matched element and
 * require every other element's series to line up with it position by position, throwing
 * InvalidOperationException otherwise. Several methods return null when nothing matches, and the
 * link-based methods use GetLinksElementsIds to choose node ids or link ids from the result type.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution;

/// <summary>
/// Service pour convertir les résultats hydrauliques en time series.
/// </summary>
public class HydraulicResultConversionService : IHydraulicResultConversionService
{
    /// <summary>
    /// Récupère des types <see cref="TimeSeriesTimeValues" /> d'un équipement du modèles.
    /// </summary>
    /// <param name="equipment">Équipement du modèle.</param>
    /// <param name="results">Résultat du modèle.</param>
    /// <returns>Les valeurs correspondant au résultat.</returns>
    public TimeSeriesTimeValues<double> GetEquipmentTimeSeriesTimeValues(
        ModelEquipment equipment,
        HydraulicModelElementResults results)
    {
        // Null entries are dropped before wrapping. The list is built even when no branch below
        // matches and the method returns null.
        var values = results.Values.SelectNonNull()
            .ToList();

        ScalarTimeSeries? ts = null;
        // The result type and the equipment's runtime type must agree: Flow goes only with links,
        // OpeningPercentage only with valves, and WaterLevel and Volume only with storage tanks. A
        // Flow result on a storage tank enters the tank branch, matches neither inner case and
        // leaves ts null.
        if (results.Type == HydraulicModelResultType.Flow && equipment is ModelEquipmentLink linkEquipment)
        {
            ts = linkEquipment.FlowTimeSeries;
        }
        else if (results.Type == HydraulicModelResultType.OpeningPercentage && equipment is ModelValve modelValve)
        {
            ts = modelValve.OpeningPercentageTimeSeries;
        }
        else if (equipment is ModelStorageTank storageTankElement)
        {
            if (results.Type == HydraulicModelResultType.WaterLevel)
            {
                ts = storageTankElement.WaterLevelTimeSeries;
            }
            else if (results.Type == HydraulicModelResultType.Volume)
            {
                ts = storageTankElement.VolumeTimeSeries;
            }
        }

        // A null return means this equipment has no destination series for the result type, so
        // callers must handle null.
        if (ts is null)
        {
            return null;
        }

        return new TimeSeriesTimeValues<double>(ts, values);
    }

    /// <summary>
    /// Récupère des types <see cref="TimeSeriesTimeValues" /> pour le calcul des volumes des liens.
    /// </summary>
    /// <param name="timeSeries">Time series modèle de destination.</param>
    /// <param name="results">Résultats du modèle.</param>
    /// <param name="links">Liens du modèle.</param>
    /// <returns>Les valeurs correspondant au résultat.</returns>
    public TimeSeriesTimeValues<double> GetLinksVolumeTimeSeriesTimeValues(
        Link[] links,
        ScalarTimeSeries timeSeries,
        IEnumerable<HydraulicModelElementResults> results)
    {
        ValidationHelper.IsNotNull(links);
        ValidationHelper.AllItemsAreNotNull(links);
        ValidationHelper.IsNotNull(timeSeries);
        ValidationHelper.IsNotNull(results);
        ValidationHelper.AllItemsAreNotNull(results);

        TimeSeriesTimeValues<double> result = null;

        // Only Volume results whose ExternalId is one of the given link ids are kept. ToDictionary
        // throws ArgumentException if two kept results share an ExternalId.
        var volumeResults = results.Where(r => r.Type == HydraulicModelResultType.Volume && links.Any(l => l.Id == r.ExternalId))
            .ToDictionary(l => l.ExternalId, l => l.Values);

        if (volumeResults.Count > 0)
        {
            // The time stamps of whichever entry the dictionary yields first become the reference
            // axis for the sum.
            var timeSteps = volumeResults.First()
                .Value.Select(v => v.Time)
                .ToList();

            // Every link must have a volume result, and every series must be as long as the
            // reference. Otherwise the whole sum is refused, because summing only some links would
            // give a smaller total than the real one.
            if (links.Length != volumeResults.Count || volumeResults.Values.Any(v => v.Count != timeSteps.Count))
            {
                var missingIds = links.Select(x => x.Id).Except(volumeResults.Keys);

                throw new InvalidOperationException("Some links volume values are missing to compute the volume " +
                                                    $"(missing result link: {string.Join("; ", missingIds)}).");
            }

            var values = new List<TimeValue<double>>();
            foreach (var timeStep in timeSteps)
            {
                // For each reference step, each link's value at exactly that time is looked up.
                // SingleOrDefault throws if a link's series holds the same time twice, and a link
                // without that time leaves the list shorter than the dictionary, which the next
                // check catches.
                var linkVolumes = volumeResults.SelectNonNull(l => l.Value.SingleOrDefault(v => v.Time == timeStep))
                    .ToList();

                if (linkVolumes.Count != volumeResults.Count)
                {
                    var missingIds =
                        volumeResults.Where(l => !l.Value.Any(v => v.Time == timeStep))
                            .Select(l => l.Key);

                    throw new InvalidOperationException("Some links volume values are missing to compute the volume " +
                                                        $"(missing result link: {string.Join("; ", missingIds)}" +
                                                        $" for time step {timeStep}).");
                }

                // The step value is the plain sum of the link volumes. For example, two links at
                // 3.0 and 4.5 give 7.5.
                values.Add(TimeValue<double>.Create(timeStep, linkVolumes.Sum(v => v.Value)));
            }

            result = new TimeSeriesTimeValues<double>(timeSeries, values);
        }

        // Links and results were validated above, so null comes back only when no link has a
        // Volume result.
        return result;
    }

    /// <summary>
    /// Récupère des types <see cref="TimeSeriesTimeValues" /> à partir des résultats modèle.
    /// </summary>
    /// <param name="links">Liens du modèle.</param>
    /// <param name="timeSeries">Time series modèle de destination.</param>
    /// <param name="results">Résultats du modèle.</param>
    /// <param name="resultType">ResultType que l'on souhaite récupérer.</param>
    /// <returns>Les valeurs correspondant au résultat.</returns>
    public TimeSeriesTimeValues<TableField> GetLinksTimeSeriesTimeValues(
        Link[] links,
        KeyValueTableTimeSeries timeSeries,
        IEnumerable<HydraulicModelElementResults> results,
        HydraulicModelResultType resultType)
    {
        // WaterLevel requests are matched against the upstream and downstream node ids of the
        // links; all other types are matched against the link ids themselves.
        HashSet<string> elementsIds = GetLinksElementsIds(links, resultType);

        return GetTimeSeriesTimeValues(elementsIds, timeSeries, results, resultType);
    }

    /// <summary>
    /// Récupère des types <see cref="TimeSeriesTimeValues" /> à partir des résultats modèle de liens fixes.
    /// </summary>
    /// <param name="ids">Identifiants des éléments du modèle.</param>
    /// <param name="timeSeries">Time series modèle de destination.</param>
    /// <param name="results">Résultats du modèle.</param>
    /// <param name="resultType">ResultType que l'on souhaite récupérer.</param>
    /// <returns>Les valeurs correspondant au résultat.</returns>
    public TimeSeriesTimeValues<TableField> GetTimeSeriesTimeValues(
        HashSet<string> ids,
        KeyValueTableTimeSeries timeSeries,
        IEnumerable<HydraulicModelElementResults> results,
        HydraulicModelResultType resultType)
    {
        ValidationHelper.IsNotNull(timeSeries);
        ValidationHelper.IsNotNull(results);
        ValidationHelper.AllItemsAreNotNull(results);

        // Results are filtered by type and by membership in ids. Duplicate ExternalIds among the
        // kept results make ToDictionary throw ArgumentException.
        var linksResults = results.Where(r => r.Type == resultType && ids.Contains(r.ExternalId))
            .ToDictionary(l => l.ExternalId, l => l.Values);
        if (linksResults.Count == 0)
        {
            return null;
        }

        // The first element's time stamps define the steps. One empty TableField is created per
        // step before any rows are added, so rows from every element land in the same per-step
        // table. Duplicate times in that first series make ToDictionary throw.
        var timeSteps = linksResults.First()
            .Value.Select(v => v.Time)
            .ToList();

        var timeValues = new List<TimeValue<TableField>>();
        var tableFieldByTimeSteps =
            timeSteps.ToDictionary(t => t, _ => timeSeries.CreateTableField());

        foreach (var linkResults in linksResults)
        {
            // A series exactly one entry short is padded by repeating its last value at the final
            // reference step. For example, with steps t0..t3 and values at t0..t2, a (t3, value at
            // t2) entry is added, so a series that stops one step early still lines up.
            if (linkResults.Value.Count == timeSteps.Count - 1)
            {
                linkResults.Value.Add(TimeValue<double>.Create(timeSteps.Last(), linkResults.Value.Last().Value));
            }

            for (var i = 0; i < timeSteps.Count; i++)
            {
                var timeStep = timeSteps[i];
                // Alignment is checked by position: the i-th entry must carry the i-th reference
                // time. A shifted or gapped series therefore throws instead of writing values
                // under the wrong step.
                if (linkResults.Value[i].Time != timeStep)
                {
                    throw new InvalidOperationException("Element " + linkResults.Key + " results time steps are missing or invalid.");
                }

                tableFieldByTimeSteps[timeSteps[i]].AddRow(linkResults.Key, linkResults.Value[i].Value);
            }
        }

        foreach (var tableFieldByTimeStep in tableFieldByTimeSteps)
        {
            timeValues.Add(TimeValue<TableField>.Create(tableFieldByTimeStep.Key, tableFieldByTimeStep.Value));
        }

        return new TimeSeriesTimeValues<TableField>(timeSeries, timeValues);
    }

    /// <summary>
    /// Récupère les <see cref="TimeSeriesTimeValues" /> du pourcentage de remplissage des liens à partir
    /// des résultats modèle.
    /// </summary>
    /// <param name="links">Liens du modèle.</param>
    /// <param name="timeSeries">Time series modèle de destination.</param>
    /// <param name="results">Résultats du modèle.</param>
    /// <returns>Les valeurs correspondant au résultat.</returns>
    public TimeSeriesTimeValues<TableField> GetLinksLevelPercentageTimeSeriesTimeValues(
        Link[] links,
        KeyValueTableTimeSeries timeSeries,
        IEnumerable<HydraulicModelElementResults> results)
    {
        ValidationHelper.IsNotNull(links);
        ValidationHelper.AllItemsAreNotNull(links);
        ValidationHelper.IsNotNull(timeSeries);
        ValidationHelper.IsNotNull(results);
        ValidationHelper.AllItemsAreNotNull(results);

        // Water levels are node results, so the expected ids are the nodes at both ends of each
        // link.
        var expectedIds = GetLinksElementsIds(links, HydraulicModelResultType.WaterLevel);
        var nodesWaterLevels = results.Where(r => r.Type == HydraulicModelResultType.WaterLevel && expectedIds.Contains(r.ExternalId))
            .ToDictionary(k => k.ExternalId, v => v.Values);

        if (nodesWaterLevels.Count == 0)
        {
            return null;
        }

        var timeSteps = nodesWaterLevels.First()
            .Value.Select(v => v.Time)
            .ToList();

        var tableFieldByTimeSteps = timeSteps.ToDictionary(k => k, _ => timeSeries.CreateTableField());

        foreach (var link in links)
        {
            // A link gets rows only when both end node ids are set and both nodes have water level
            // results. Other links are left out of every step without an error.
            if (link.UpstreamNodeId != null
                && link.DownstreamNodeId != null
                && nodesWaterLevels.TryGetValue(link.UpstreamNodeId, out var upstreamWaterLevel)
                && nodesWaterLevels.TryGetValue(link.DownstreamNodeId, out var downstreamWaterLevel))
            {
                for (var i = 0; i < timeSteps.Count; i++)
                {
                    var timeStep = timeSteps[i];

                    if (upstreamWaterLevel[i].Time != timeStep)
                    {
                        throw new InvalidOperationException("Element " + link.UpstreamNodeId + " results time steps are missing or invalid.");
                    }

                    if (downstreamWaterLevel[i].Time != timeStep)
                    {
                        throw new InvalidOperationException("Element " + link.DownstreamNodeId + " results time steps are missing or invalid.");
                    }

                    // A section whose roof is at or below its invert at either end would divide by
                    // zero or give a flipped sign, so that link gets no row. The check comes after
                    // the time checks, so misaligned series still throw for such a link.
                    if (link.UpstreamRoof - link.UpstreamInvert <= 0 || link.DownstreamRoof - link.DownstreamInvert <= 0)
                    {
                        continue;
                    }

                    // Each end's fill is the water height above the invert divided by the
                    // invert-to-roof height, and the row stores the mean of both ends. For
                    // example, upstream invert 10, roof 12 and level 11 give 0.5; downstream
                    // invert 9, roof 11 and level 10.5 give 0.75; the mean is 0.625. Values are
                    // not clamped, so a level above the roof gives more than 1.
                    var upstreamLevelPercentage = (upstreamWaterLevel[i].Value - link.UpstreamInvert) /
                                                  (link.UpstreamRoof - link.UpstreamInvert);
                    var downstreamLevelPercentage = (downstreamWaterLevel[i].Value - link.DownstreamInvert) /
                                                    (link.DownstreamRoof - link.DownstreamInvert);
                    var mean = (upstreamLevelPercentage + downstreamLevelPercentage) / 2;

                    tableFieldByTimeSteps[timeStep].AddRow(link.Id, mean);
                }
            }
        }

        // Each per-step table becomes one time value. A step keeps its table even if no link added
        // a row to it.
        var timeValues = tableFieldByTimeSteps.Select(s => TimeValue<TableField>.Create(s.Key, s.Value))
            .ToList();

        return new TimeSeriesTimeValues<TableField>(timeSeries, timeValues);
    }

    /// <summary>
    /// Récupère les <see cref="TimeSeriesTimeValues" /> du pourcentage de remplissage des liens à partir
    /// des résultats modèle.
    /// </summary>
    /// <param name="links">Liens du modèle.</param>
    /// <param name="timeSeries">Time series modèle de destination.</param>
    /// <param name="results">Résultats du modèle.</param>
    /// <returns>Les valeurs correspondant au résultat.</returns>
    public TimeSeriesTimeValues<TableField> GetLinksVolumePercentageTimeSeriesTimeValues(
        IEnumerable<Link> links,
        KeyValueTableTimeSeries timeSeries,
        IEnumerable<HydraulicModelElementResults> results)
    {
        ValidationHelper.IsNotNull(links);
        ValidationHelper.AllItemsAreNotNull(links);
        ValidationHelper.IsNotNull(timeSeries);
        ValidationHelper.IsNotNull(results);
        ValidationHelper.AllItemsAreNotNull(results);

        // Volume results are per link, so the ids here are link ids.
        var expectedIds = GetLinksElementsIds(links, HydraulicModelResultType.Volume);
        var linksVolumes = results.Where(r => r.Type == HydraulicModelResultType.Volume && expectedIds.Contains(r.ExternalId))
            .ToDictionary(k => k.ExternalId, v => v.Values);

        if (linksVolumes.Count == 0)
        {
            return null;
        }

        var timeSteps = linksVolumes.First()
            .Value.Select(v => v.Time)
            .ToList();

        var tableFieldByTimeSteps = timeSteps.ToDictionary(k => k, _ => timeSeries.CreateTableField());

        foreach (var link in links)
        {
            // Links with no positive volume are skipped, which keeps the division below from using
            // zero or a negative capacity. Links without a Volume result are skipped as well.
            if (link.Volume <= 0 || !linksVolumes.TryGetValue(link.Id, out var volumes))
            {
                continue;
            }

            for (var i = 0; i < timeSteps.Count; i++)
            {
                var timeStep = timeSteps[i];

                if (volumes[i].Time != timeStep)
                {
                    throw new InvalidOperationException("Element " + link.Id + " results time steps are missing or invalid.");
                }

                // The row stores the result volume as a fraction of the link's capacity. For
                // example, 5 out of 20 gives 0.25. The value is not clamped, so it can exceed 1.
                var volumePercentage = volumes[i].Value / link.Volume;

                tableFieldByTimeSteps[timeStep].AddRow(link.Id, volumePercentage);
            }
        }

        var timeValues = tableFieldByTimeSteps.Select(s => TimeValue<TableField>.Create(s.Key, s.Value))
            .ToList();

        return new TimeSeriesTimeValues<TableField>(timeSeries, timeValues);
    }

    /// <summary>
    /// Récupère les valeurs du résultat modèle.
    /// </summary>
    /// <param name="source">Source de 'Time series' à mettre à jour.</param>
    /// <param name="element">Élement réseau dont on souhaite récupérer les valeurs.</param>
    /// <param name="results">Résultats du modèle.</param>
    /// <returns>Les valeurs correspondant au résultat.</returns>
    public TimeSeriesTimeValues<double> GetModelScalarDataSourceTimeValues(
        HydraulicModelScalarDataSource source,
        NetworkElement element,
        IEnumerable<HydraulicModelElementResults> results)
    {
        ValidationHelper.IsNotNull(source);
        ValidationHelper.IsNotNull(element);
        ValidationHelper.IsNotNull(results);
        ValidationHelper.AllItemsAreNotNull(results);

        // The result is found by element id alone, whatever its result type. SingleOrDefault
        // throws InvalidOperationException if more than one result has that id.
        var elementResults = results.SingleOrDefault(r => r.ExternalId == element.Id);
        if (elementResults is null)
        {
            throw new InvalidOperationException($"Result are missing for model scalar source {source.ModelIdentifier}. ");
        }

        // The element's values are passed as they are, with no null filtering and no alignment
        // check.
        return new TimeSeriesTimeValues<double>(source.TimeSeries, elementResults.Values);
    }

    /// <summary>
    /// For WaterLevel, the set holds the node ids at both ends of every link; for any other type it
    /// holds the link ids. Distinct removes shared nodes, so links n1→n2 and n2→n3 give {n1, n2,
    /// n3}.
    /// </summary>
    private HashSet<string> GetLinksElementsIds(IEnumerable<Link> links, HydraulicModelResultType resultType)
    {
        ValidationHelper.IsNotNull(links);
        ValidationHelper.AllItemsAreNotNull(links);

        var elementsIds = new HashSet<string>();
        if (resultType == HydraulicModelResultType.WaterLevel)
        {
            var nodeIds = new List<string>();
            nodeIds.AddRange(links.Select(l => l.UpstreamNodeId));
            nodeIds.AddRange(links.Select(l => l.DownstreamNodeId));

            elementsIds.AddRange(nodeIds.Distinct());
        }
        else
        {
            elementsIds.AddRange(links.Select(l => l.Id)
                .Distinct());
        }

        return elementsIds;
    }
}
