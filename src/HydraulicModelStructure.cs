/*
 * Holds a hydraulic network of nodes, links and catchments, each kept in a read-only dictionary
 * keyed by element Id, and converts the network to and from JSON. Deserialize reads JSON into the
 * private Serialized* shapes, turns each one into its model object, and then resolves each link's
 * end ids to Node objects from the same model. Serialize does the reverse and writes only the end
 * ids for links, so node references are rebuilt on every load. SetModel validates new arrays and
 * then swaps in all three dictionaries together. The Contains and Get methods look elements up by
 * id.
 */
using FendaVia.Em2s;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class HydraulicModelStructure
    {
        /// <summary>
        /// Each dictionary is keyed by element Id. Deserialize and SetModel replace a dictionary as
        /// a whole rather than editing it.
        /// </summary>
        private IReadOnlyDictionary<string, Link> links;
        private IReadOnlyDictionary<string, Node> nodes;
        private IReadOnlyDictionary<string, Catchment> catchments;
        
        public HydraulicModelStructure()
        {
            links = new Dictionary<string, Link>();
            nodes = new Dictionary<string, Node>();
            catchments = new Dictionary<string, Catchment>();
        }

        /// <summary>
        /// ToDictionary throws on a repeated Id, so JSON with two nodes, two links or two
        /// catchments sharing an Id fails to load instead of keeping one of them.
        /// </summary>
        public static HydraulicModelStructure Deserialize(string model)
        {
            var network = JsonConvert.DeserializeObject<SerializedNetwork>(model);
            var hydraulicModel = new HydraulicModelStructure
            {
                nodes = network.Nodes.Select(n => n.ToNode()).ToDictionary(n => n.Id, n => n),
                links = network.Links.Select(l => l.ToLink()).ToDictionary(l => l.Id, l => l)
            };
            
            hydraulicModel.catchments = network.Catchments.Select(l => l.ToCatchment()).ToDictionary(l => l.Id, l => l);

            // This pass must run after the nodes dictionary is built, because the link ends are
            // looked up in it.
            foreach (var link in hydraulicModel.links.Values)
            {
                // An empty end id, or one naming no node in this model, leaves that end null
                // instead of throwing. For example, UpstreamNodeId "N9" with no node "N9" gives a
                // null UpstreamNode while the id string is kept.
                link.UpstreamNode = !string.IsNullOrEmpty(link.UpstreamNodeId) && hydraulicModel.nodes.ContainsKey(link.UpstreamNodeId) ? hydraulicModel.nodes[link.UpstreamNodeId] : null;
                link.DownstreamNode = !string.IsNullOrEmpty(link.DownstreamNodeId) && hydraulicModel.nodes.ContainsKey(link.DownstreamNodeId) ? hydraulicModel.nodes[link.DownstreamNodeId] : null;
            }
            
            return hydraulicModel;
        }

        public string Serialize()
        {
            // Links are written with their end ids only, not the Node objects, so the output stays
            // flat and Deserialize relinks the ends.
            var network = new SerializedNetwork
            {
                Nodes = nodes.Select(n => new SerializedNode(n.Value)).ToArray(),
                Links = links.Select(l => new SerializedLink(l.Value)).ToArray(),
                Catchments = catchments.Select(l => new SerializedCatchment(l.Value)).ToArray()
            };

            return JsonConvert.SerializeObject(network);
        }

        /// <summary>
        /// Replaces the whole model. Checks run in order: duplicate nodes, duplicate links, link
        /// ends, then duplicate catchments. Nothing is replaced until every check has passed.
        /// </summary>
        public void SetModel(Node[] nodes, Link[] links, Catchment[] catchments)
        {
            // GroupBy is deferred, so nodesById and linksById regroup the input arrays each time
            // they are enumerated: once for the duplicate check and again for ToDictionary.
            var nodesById = nodes.GroupBy(n => n.Id);
            var linksById =
                links.GroupBy(x => x.Id);

            // Yields the key of each group with more than one member. For ids A, B, A this gives
            // "A", and the message reads "Duplicate nodes found : A".
            var duplicateNodes = nodesById.Where(g => g.Count() > 1).Select(g => g.Key);

            if (duplicateNodes.Any())
            {
                throw new Exception("Duplicate nodes found : " + string.Join(",", duplicateNodes));
            }

            var duplicateLinks = linksById.Where(g => g.Count() > 1).Select(g => g.Key);

            if (duplicateLinks.Any())
            {
                throw new Exception("Duplicate links found : " + string.Join(",", duplicateLinks));
            }
            
            // The link check looks ends up in the new set of nodes rather than the old one.
            var newNodes = nodesById.ToDictionary(n => n.Key, n => n.First());

            // Because && binds tighter than ||, a link fails when its downstream Node is set but
            // missing from the new nodes, or its upstream Node is set but missing. Ends left null
            // pass. Only the Node objects' Ids are tested, not the UpstreamNodeId and
            // DownstreamNodeId strings. For example, a link whose DownstreamNode has Id "N5" fails
            // unless a new node has Id "N5".
            var invalidLinks = links.Where(l => l.DownstreamNode != null && !newNodes.ContainsKey(l.DownstreamNode.Id) || l.UpstreamNode != null && !newNodes.ContainsKey(l.UpstreamNode.Id)).ToList();
            
            if (invalidLinks.Count > 0)
            {
                throw new Exception("Links contains invalid links : " + string.Join(",", invalidLinks.Select(l => l.Id)));
            }

            // This check runs last, so input with both a bad link and a duplicate catchment
            // reports only the link.
            var duplicatedCatchments = catchments.GroupBy(g => g.Id).Where(g => g.Count() > 1).Select(g => g.Key);
            
            if (duplicatedCatchments.Any())
            {
                throw new Exception("Duplicate catchments found : " + string.Join(",", duplicatedCatchments));
            }
            
            // Each group now holds exactly one element, so First() loses nothing. Unlike
            // Deserialize, link end references are kept as the caller set them and are not
            // resolved from ids.
            this.nodes = newNodes;
            this.links = linksById.ToDictionary(n => n.Key, n => n.First());
            this.catchments = catchments.ToDictionary(n => n.Id, n => n);
        }
        
        public IReadOnlyCollection<Link> GetAllLinks()
        {
            return links.Values.ToReadOnlyCollection();
        }
        
        public IReadOnlyCollection<Node> GetAllNodes()
        {
            return nodes.Values.ToReadOnlyCollection();
        }
        
        public IReadOnlyCollection<Catchment> GetAllCatchments()
        {
            return catchments.Values.ToReadOnlyCollection();
        }

        public bool ContainsLink(string linkId)
        {
            return links.ContainsKey(linkId);
        }

        public bool ContainsNode(string nodeId)
        {
            return nodes.ContainsKey(nodeId);
        }
        
        public bool ContainsCatchment(string catchmentId)
        {
            return catchments.ContainsKey(catchmentId);
        }

        /// <summary>
        /// The lookup is deferred. The id check runs, and an unknown id throws
        /// InvalidOperationException, only when the result is enumerated, and again on each
        /// enumeration. Results follow the order of the ids given, and repeated ids give repeated
        /// elements.
        /// </summary>
        public IEnumerable<Link> GetLinks(params string[] linkIds)
        {
            return linkIds.Select(id =>
            {
                if (ContainsLink(id))
                    return links[id];
                throw new InvalidOperationException($"Invalid link id {id}.");
            });
        }

        /// <summary>
        /// Same deferred, order-keeping lookup as GetLinks, here over nodes.
        /// </summary>
        public IEnumerable<Node> GetNodes(params string[] nodeIds)
        {
            return nodeIds.Select(id =>
            {
                if (ContainsNode(id))
                    return nodes[id];
                throw new InvalidOperationException($"Invalid node id {id}.");
            });
        }
        
        /// <summary>
        /// Same deferred, order-keeping lookup as GetLinks, here over catchments.
        /// </summary>
        public IEnumerable<Catchment> GetCatchments(params string[] catchmentIds)
        {
            return catchmentIds.Select(id =>
            {
                if (ContainsCatchment(id))
                    return catchments[id];
                throw new InvalidOperationException($"Invalid catchment id {id}.");
            });
        }

        /// <summary>
        /// The JSON root. Its property names are the keys that Deserialize reads and Serialize
        /// writes.
        /// </summary>
        private class SerializedNetwork
        {
            public SerializedLink[] Links { get; set; }
            public SerializedNode[] Nodes { get; set; }
            public SerializedCatchment[] Catchments { get; set; }
        }

        /// <summary>
        /// Holds the Id and extended properties shared by every serialized element. One constructor
        /// copies from a model element; the parameterless one leaves the fields for the JSON reader
        /// to fill.
        /// </summary>
        private abstract class SerializedNetworkElement
        {
            public IDictionary<string, string> ExtendedProperties { get; set; } = new Dictionary<string, string>();
            
            protected SerializedNetworkElement()
            {
            }
            
            protected SerializedNetworkElement(NetworkElement element)
            {
                Id = element.Id;
                // GetAsDictionary returns the element's own dictionary, so the serialized shape
                // shares that dictionary object rather than holding a copy.
                ExtendedProperties = element.ExtendedProperties.GetAsDictionary();
            }

            public string Id { get; set; }
        }

        private class SerializedNode : SerializedNetworkElement
        {
            public SerializedNode() {}
            
            public SerializedNode(Node node) : base(node)
            {
                GroundElevation = node.GroundElevation;
                Location = node.Location;
                Type = node.Type;
            }
            
            public double GroundElevation { get; set; }
            
            public Location Location { get; set; }
            
            public NodeType Type { get; set; }

            /// <summary>
            /// Wraps the read dictionary in a new extended-properties object. That object keeps the
            /// same dictionary instance rather than copying it.
            /// </summary>
            public Node ToNode()
            {
                return new Node
                {
                    Id = Id,
                    GroundElevation = GroundElevation,
                    Location = Location,
                    Type = Type,
                    ExtendedProperties = new NetworkElementExtendedProperties(ExtendedProperties)
                };
            }
        }

        private class SerializedLink : SerializedNetworkElement
        {
            public SerializedLink() {}
            
            public SerializedLink(Link link) : base(link)
            {
                Length = link.Length;
                // Only the id strings are stored. ToLink puts them back into the id properties and
                // leaves the Node references for Deserialize to resolve.
                UpstreamNode = link.UpstreamNodeId;
                DownstreamNode = link.DownstreamNodeId;
                UpstreamInvert = link.UpstreamInvert;
                DownstreamInvert = link.DownstreamInvert;
                UpstreamRoof = link.UpstreamRoof;
                DownstreamRoof = link.DownstreamRoof;
                Type = link.Type;
                Volume = link.Volume;
            }
            
            public string UpstreamNode { get; set; }
            
            public string DownstreamNode { get; set; }
            
            public double Length { get; set; }
            
            public double UpstreamInvert { get; set; }
            
            public double DownstreamInvert { get; set; }
            
            public double UpstreamRoof { get; set; }
            
            public double DownstreamRoof { get; set; }
            
            public LinkType Type { get; set; }
            
            public double Volume { get; set; }

            public Link ToLink()
            {
                return new Link
                {
                    Id = Id,
                    UpstreamNodeId = UpstreamNode,
                    DownstreamNodeId = DownstreamNode,
                    Length = Length,
                    UpstreamInvert = UpstreamInvert,
                    DownstreamInvert = DownstreamInvert,
                    UpstreamRoof = UpstreamRoof,
                    DownstreamRoof = DownstreamRoof,
                    Type = Type,
                    Volume = Volume,
                    ExtendedProperties = new NetworkElementExtendedProperties(ExtendedProperties)
                };
            }
        }
        
         private class SerializedCatchment : SerializedNetworkElement
        {
            public List<Location> Polygon { get; set; }
            
            public SerializedCatchment() { }
            
            public SerializedCatchment(Catchment catchment) : base(catchment)
            {
                // The base constructor has already set Id. The Polygon list is assigned by
                // reference here and again in ToCatchment, so the model and the serialized shape
                // share one list.
                Id = catchment.Id;
                Polygon = catchment.Polygon;
            }

            public Catchment ToCatchment()
            {
                return new Catchment
                {
                    Id = Id,
                    Polygon = Polygon,
                    ExtendedProperties = new NetworkElementExtendedProperties(ExtendedProperties)
                };
            }
        }
    }
}
