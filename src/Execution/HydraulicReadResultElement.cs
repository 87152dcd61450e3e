/*
 * Collects the nodes, links and catchments whose results of one result type are to be read, and
 * for pollutants of one pollutant name. Each kind sits in its own dictionary keyed by Id, so
 * membership tests and duplicate detection go by Id. The single add methods throw
 * InvalidOperationException for an Id already present, and the bulk add methods only loop over
 * them. Callers that may pass repeats filter them first, as the query builder does with Distinct
 * and the query merge does with the Contains checks.
 */
using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Model.Hydraulic.Execution;

public class HydraulicReadResultElement
{
    private readonly IDictionary<string, Node> nodes;
    private readonly IDictionary<string, Link> links;
    private readonly IDictionary<string, Catchment> catchments;

    public HydraulicReadResultElement(HydraulicModelResultType type)
    {
        Type = type;
        nodes = new Dictionary<string, Node>();
        links = new Dictionary<string, Link>();
        catchments = new Dictionary<string, Catchment>();
    }
    /// <summary>
    /// Used for pollutant results; the other constructor leaves PollutantName null, and the query
    /// merge compares against that value.
    /// </summary>
    public HydraulicReadResultElement(HydraulicModelResultType type, string pollutantName)
    {
        Type = type;
        PollutantName = pollutantName;
        nodes = new Dictionary<string, Node>();
        links = new Dictionary<string, Link>();
        catchments = new Dictionary<string, Catchment>();
    }

    public HydraulicModelResultType Type { get; }

    public string PollutantName { get; }

    public IEnumerable<Node> Nodes => nodes.Values;

    public IEnumerable<Link> Links => links.Values;

    public IEnumerable<Catchment> Catchments => catchments.Values;

    /// <summary>
    /// True as soon as any one of the three collections has an entry; queries drop elements for
    /// which this is false.
    /// </summary>
    public bool IsNotEmpty => Nodes.Any() || Links.Any() || Catchments.Any();

    public bool ContainsNode(Node node) => nodes.ContainsKey(node.Id);

    public bool ContainsLink(Link link) => links.ContainsKey(link.Id);

    public bool ContainsCatchment(Catchment catchment) => catchments.ContainsKey(catchment.Id);

    /// <summary>
    /// Stops at the first link whose Id is already present, leaving the links before it added.
    /// </summary>
    public void AddLinks(IEnumerable<Link> links)
    {
        foreach (var link in links)
        {
            AddLink(link);
        }
    }

    public void AddLink(Link link)
    {
        FendaVia.Em2s.ValidationHelper.IsNotNull(link);
        if (ContainsLink(link))
        {
            throw new InvalidOperationException($"Link {link.Id} already added to element.");
        }

        links.Add(link.Id, link);
    }

    public void AddNodes(IEnumerable<Node> nodes)
    {
        ValidationHelper.IsNotNull(nodes);
        foreach (var node in nodes)
        {
            AddNode(node);
        }
    }

    public void AddNode(Node node)
    {
        ValidationHelper.IsNotNull(node);
        if (ContainsNode(node))
        {
            throw new InvalidOperationException($"Node {node.Id} already added to element.");
        }

        nodes.Add(node.Id, node);
    }

    public void AddCatchments(IEnumerable<Catchment> catchments)
    {
        ValidationHelper.IsNotNull(catchments);
        foreach (var catchment in catchments)
        {
            AddCatchment(catchment);
        }
    }

    public void AddCatchment(Catchment catchment)
    {
        ValidationHelper.IsNotNull(catchment);
        if (ContainsCatchment(catchment))
        {
            throw new InvalidOperationException($"Catchment {catchment.Id} already added to element.");
        }

        catchments.Add(catchment.Id, catchment);
    }
}
