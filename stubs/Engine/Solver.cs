// Stand-in hydraulic engine: the solver's computation (flows routed down the network, then levels, speeds and volumes, per step).
namespace HydraulicEngine;

/// <summary>
/// A plain stand-in of a hydraulic solver, computing each step of the run window on its own:
/// <list type="bullet">
/// <item>inflows: the flow boundaries at their nodes, plus the runoff of the catchments draining to a node
/// (rain depth of the step x catchment area / step duration);</item>
/// <item>flows: nodes are taken from upstream to downstream; what enters a node (inflows and incoming links) leaves
/// by its outgoing links: a link under an active flow rule takes the rule's flow, the others share the rest equally,
/// a pump state rule multiplying a share by 0 or 1, a gate position rule by the opening fraction;</item>
/// <item>depth in a link: y = H * Q / (Q + Qh), H the section height, Qh the flow through the half-filled section
/// at <see cref="ReferenceSpeed"/>;</item>
/// <item>level of a node: its bottom plus the largest depth of its links, raised to
/// the level of a higher downstream node (backwater); a level boundary or an active level rule sets it instead;</item>
/// <item>speed = Q / full section; volume = section width x wetted depth x length; capacity = filled fraction.</item>
/// </list>
/// </summary>
public class Solver
{
    /// <summary>Speed (m/s) of the flow that half fills a section (the depth rule).</summary>
    public const double ReferenceSpeed = 1.0;

    /// <summary>Section height (m) of a link the model gives neither roof nor volume for.</summary>
    public const double NominalHeight = 1.0;

    private const int MaxSteps = 100_000;

    private readonly SolverInputs inputs;
    private readonly TextWriter log;
    private readonly TimeSpan timeStep;
    private readonly Dictionary<string, SolverNode> nodes = new();
    private readonly Dictionary<string, List<SolverLink>> outgoing = new();
    private readonly Dictionary<string, List<SolverLink>> incoming = new();
    private readonly Dictionary<string, Section> sections = new();
    private readonly Dictionary<string, double> bottoms = new();
    private readonly List<SolverNode> order = new();

    public Solver(SolverInputs inputs, TextWriter log)
    {
        this.inputs = inputs ?? throw new InvalidDataException("No inputs.");
        this.log = log;
        Normalize(inputs);

        if (!(inputs.TimeStepSeconds > 0))
        {
            throw new InvalidDataException($"The time step must be positive (got {inputs.TimeStepSeconds} s).");
        }

        timeStep = TimeSpan.FromSeconds(inputs.TimeStepSeconds);
        if (inputs.EndTime < inputs.StartTime)
        {
            throw new InvalidDataException($"The run ends ({inputs.EndTime:o}) before it starts ({inputs.StartTime:o}).");
        }

        if ((inputs.EndTime - inputs.StartTime) / timeStep > MaxSteps)
        {
            throw new InvalidDataException($"The run window holds more than {MaxSteps} steps.");
        }

        if (inputs.Nodes.Count == 0)
        {
            throw new InvalidDataException("The model has no node.");
        }

        foreach (var node in inputs.Nodes)
        {
            if (string.IsNullOrWhiteSpace(node.Id) || !nodes.TryAdd(node.Id, node))
            {
                throw new InvalidDataException($"Node id '{node.Id}' is blank or repeated.");
            }

            outgoing[node.Id] = new List<SolverLink>();
            incoming[node.Id] = new List<SolverLink>();
        }

        foreach (var link in inputs.Links)
        {
            if (string.IsNullOrWhiteSpace(link.Id) || sections.ContainsKey(link.Id))
            {
                throw new InvalidDataException($"Link id '{link.Id}' is blank or repeated.");
            }

            CheckNode(link.UpstreamNode, $"link {link.Id}");
            CheckNode(link.DownstreamNode, $"link {link.Id}");
            sections[link.Id] = new Section(link);
            if (!string.IsNullOrEmpty(link.UpstreamNode))
            {
                outgoing[link.UpstreamNode].Add(link);
            }

            if (!string.IsNullOrEmpty(link.DownstreamNode))
            {
                incoming[link.DownstreamNode].Add(link);
            }
        }

        var catchmentIds = new HashSet<string>();
        foreach (var catchment in inputs.Catchments)
        {
            if (string.IsNullOrWhiteSpace(catchment.Id) || !catchmentIds.Add(catchment.Id))
            {
                throw new InvalidDataException($"Catchment id '{catchment.Id}' is blank or repeated.");
            }

            CheckNode(catchment.OutletNode, $"catchment {catchment.Id}");
        }

        inputs.FlowBoundaries.ForEach(b => CheckNode(b.ElementId, "a flow boundary", required: true));
        inputs.LevelBoundaries.ForEach(b => CheckNode(b.ElementId, "a level boundary", required: true));
        foreach (var rain in inputs.RainBoundaries.Where(rain => !catchmentIds.Contains(rain.ElementId ?? string.Empty)))
        {
            throw new InvalidDataException($"A rain boundary names the unknown catchment '{rain.ElementId}'.");
        }

        foreach (var rule in inputs.ControlRules)
        {
            if (rule.LinkId == null || !sections.ContainsKey(rule.LinkId))
            {
                throw new InvalidDataException($"A {rule.Kind} control rule names the unknown link '{rule.LinkId}'.");
            }

            if (rule.Kind == "Level")
            {
                CheckNode(rule.NodeId, $"the level rule of link {rule.LinkId}", required: true);
            }
        }

        foreach (var node in inputs.Nodes)
        {
            bottoms[node.Id] = GetBottom(node);
        }

        OrderNodes();
    }

    public SolverResults Run()
    {
        var results = new SolverResults();
        var series = new Dictionary<(string Kind, string Id, string Type), SolverElementResult>();
        var times = new List<DateTime>();
        for (var time = inputs.StartTime; time <= inputs.EndTime; time += timeStep)
        {
            times.Add(time);
        }

        log.WriteLine($"Run '{inputs.RunName}' (id {inputs.RunId}): {inputs.Nodes.Count} nodes, {inputs.Links.Count} links, " +
                      $"{inputs.Catchments.Count} catchments, {times.Count} steps of {timeStep}, " +
                      (inputs.PreviousRunId.HasValue ? $"hotstart from run {inputs.PreviousRunId}" : "cold start") + ".");

        for (var i = 0; i < times.Count; i++)
        {
            var step = ComputeStep(times[i]);
            results.Times.Add(times[i]);
            Record(series, results, step);
            log.WriteLine($"Step {i + 1}/{times.Count} {times[i]:yyyy-MM-dd HH:mm:ss}Z: inflow {step.Inflow.Values.Sum():0.###} m3/s, " +
                          $"outflow {step.Outflow:0.###} m3/s, highest level {step.Level.Values.Max():0.###} m, " +
                          $"{step.ActiveRules} active control rule(s).");
        }

        return results;
    }

    private StepState ComputeStep(DateTime time)
    {
        var step = new StepState();
        var stepHours = timeStep.TotalHours;

        foreach (var node in inputs.Nodes)
        {
            step.Inflow[node.Id] = inputs.FlowBoundaries.Where(b => b.ElementId == node.Id).Sum(b => HeldValue(b.Values, time) ?? 0);
        }

        foreach (var catchment in inputs.Catchments)
        {
            // Rain depth (mm) of the values falling in this step.
            var depth = inputs.RainBoundaries.Where(b => b.ElementId == catchment.Id)
                .SelectMany(b => b.Values)
                .Where(v => v.Time >= time && v.Time < time + timeStep)
                .Sum(v => v.Value);
            step.RainRate[catchment.Id] = depth / stepHours;
            step.Runoff[catchment.Id] = depth / 1000 * catchment.Area / timeStep.TotalSeconds;
            if (!string.IsNullOrEmpty(catchment.OutletNode))
            {
                step.Inflow[catchment.OutletNode] += step.Runoff[catchment.Id];
            }
        }

        // Links without an upstream node only carry what a rule forces.
        Route(step, inputs.Links.Where(l => l.UpstreamNode == null).ToList(), 0, time);

        foreach (var node in order)
        {
            var total = step.Inflow[node.Id] + incoming[node.Id].Sum(l => step.Flow.GetValueOrDefault(l.Id));
            step.Through[node.Id] = total;
            Route(step, outgoing[node.Id], total, time);
            if (outgoing[node.Id].Count == 0)
            {
                step.Outflow += total;
            }
        }

        foreach (var link in inputs.Links)
        {
            var section = sections[link.Id];
            var flow = Math.Abs(step.Flow[link.Id]);
            var halfFullFlow = section.FullArea / 2 * ReferenceSpeed;
            step.Depth[link.Id] = section.Height * flow / (flow + halfFullFlow);
        }

        foreach (var node in inputs.Nodes)
        {
            var links = outgoing[node.Id].Concat(incoming[node.Id]);
            step.Level[node.Id] = bottoms[node.Id] + links.Select(l => step.Depth[l.Id]).DefaultIfEmpty(0).Max();
        }

        var forced = new HashSet<string>();
        foreach (var boundary in inputs.LevelBoundaries)
        {
            var level = HeldValue(boundary.Values, time);
            if (level.HasValue)
            {
                step.Level[boundary.ElementId] = level.Value;
                forced.Add(boundary.ElementId);
            }
        }

        foreach (var group in ActiveRules(time, "Level").GroupBy(r => r.NodeId))
        {
            step.Level[group.Key] = Strongest(group).Value;
            forced.Add(group.Key);
            step.ActiveRules++;
        }

        // Backwater: downstream nodes first, a node's water stands at least as high as a downstream one's.
        for (var i = order.Count - 1; i >= 0; i--)
        {
            var node = order[i];
            if (forced.Contains(node.Id))
            {
                continue;
            }

            foreach (var link in outgoing[node.Id].Where(l => !string.IsNullOrEmpty(l.DownstreamNode)))
            {
                step.Level[node.Id] = Math.Max(step.Level[node.Id], step.Level[link.DownstreamNode]);
            }
        }

        return step;
    }

    /// <summary>
    /// Shares what leaves a node among its links: a link under a flow rule takes the rule's flow, the others share
    /// the rest equally, scaled by an active pump state or gate position rule.
    /// </summary>
    private void Route(StepState step, List<SolverLink> links, double total, DateTime time)
    {
        var rules = links.ToDictionary(l => l.Id, l => Strongest(ActiveRules(time, "Flow", "State", "Position").Where(r => r.LinkId == l.Id)));
        var forcedFlow = links.Where(l => rules[l.Id]?.Kind == "Flow").Sum(l => rules[l.Id].Value);
        var freeLinks = links.Count(l => rules[l.Id]?.Kind != "Flow");
        var share = freeLinks > 0 ? Math.Max(0, total - forcedFlow) / freeLinks : 0;
        foreach (var link in links)
        {
            Route(step, link, share, rules[link.Id]);
        }
    }

    private void Route(StepState step, SolverLink link, double share, SolverRule rule)
    {
        var opening = 1.0;
        var flow = share;
        if (rule != null)
        {
            step.ActiveRules++;
            switch (rule.Kind)
            {
                case "Flow":
                    flow = rule.Value;
                    break;
                case "State":
                    opening = rule.Value > 0 ? 1 : 0;
                    flow = share * opening;
                    break;
                case "Position":
                    opening = rule.PositionType == "OpeningPercentage"
                        ? rule.Value / 100
                        : rule.Value / sections[link.Id].Height;
                    opening = Math.Clamp(opening, 0, 1);
                    flow = share * opening;
                    break;
            }
        }

        step.Flow[link.Id] = flow;
        step.Opening[link.Id] = opening;
    }

    private void Record(Dictionary<(string Kind, string Id, string Type), SolverElementResult> series, SolverResults results, StepState step)
    {
        void Add(string kind, string id, string type, double value)
        {
            if (!series.TryGetValue((kind, id, type), out var result))
            {
                result = new SolverElementResult { Kind = kind, Id = id, Type = type };
                series[(kind, id, type)] = result;
                results.Results.Add(result);
            }

            result.Values.Add(value);
        }

        double Speed(SolverLink link) => step.Flow[link.Id] / sections[link.Id].FullArea;

        double NodeSpeed(string nodeId)
        {
            var links = outgoing[nodeId].Count > 0 ? outgoing[nodeId] : incoming[nodeId];
            return links.Select(Speed).DefaultIfEmpty(0).MaxBy(Math.Abs);
        }

        foreach (var link in inputs.Links)
        {
            var section = sections[link.Id];
            var upstreamLevel = LevelAt(step, link.UpstreamNode ?? link.DownstreamNode);
            var downstreamLevel = LevelAt(step, link.DownstreamNode ?? link.UpstreamNode);
            var upstreamDepth = Math.Clamp(upstreamLevel - section.UpstreamInvert(this, link), 0, section.Height);
            var downstreamDepth = Math.Clamp(downstreamLevel - section.DownstreamInvert(this, link), 0, section.Height);
            var depth = (upstreamDepth + downstreamDepth) / 2;

            Add("Link", link.Id, "Flow", step.Flow[link.Id]);
            Add("Link", link.Id, "WaterLevel", (upstreamLevel + downstreamLevel) / 2);
            Add("Link", link.Id, "Speed", Speed(link));
            Add("Link", link.Id, "Volume", section.Width * depth * link.Length);
            Add("Link", link.Id, "Capacity", depth / section.Height);
            Add("Link", link.Id, "OpeningPercentage", step.Opening[link.Id] * 100);
            Add("Link", link.Id, "GatePosition", step.Opening[link.Id] * section.Height);
        }

        foreach (var node in inputs.Nodes)
        {
            var surface = node.SurfaceArea ?? outgoing[node.Id].Concat(incoming[node.Id])
                .Sum(l => sections[l.Id].Width * l.Length / 2);
            Add("Node", node.Id, "Flow", step.Through[node.Id]);
            Add("Node", node.Id, "WaterLevel", step.Level[node.Id]);
            Add("Node", node.Id, "Volume", surface * Math.Max(0, step.Level[node.Id] - bottoms[node.Id]));
            Add("Node", node.Id, "Speed", NodeSpeed(node.Id));
        }

        foreach (var catchment in inputs.Catchments)
        {
            Add("Catchment", catchment.Id, "Flow", step.Runoff[catchment.Id]);
            Add("Catchment", catchment.Id, "RainfallRate", step.RainRate[catchment.Id]);
            Add("Catchment", catchment.Id, "Speed", string.IsNullOrEmpty(catchment.OutletNode) ? 0 : NodeSpeed(catchment.OutletNode));
        }
    }

    private double LevelAt(StepState step, string nodeId) => string.IsNullOrEmpty(nodeId) ? 0 : step.Level[nodeId];

    private IEnumerable<SolverRule> ActiveRules(DateTime time, params string[] kinds) =>
        inputs.ControlRules.Where(r => kinds.Contains(r.Kind) && r.StartTime <= time && time < r.EndTime);

    /// <summary>The rule of highest priority; the latest started among equals.</summary>
    private static SolverRule Strongest(IEnumerable<SolverRule> rules) =>
        rules.OrderByDescending(r => r.Priority).ThenByDescending(r => r.StartTime).FirstOrDefault();

    /// <summary>The last value at or before the time (the first one before the values start); null without values.</summary>
    private static double? HeldValue(List<SolverValue> values, DateTime time)
    {
        var held = values.Where(v => v.Time <= time).OrderBy(v => v.Time).LastOrDefault()
                   ?? values.OrderBy(v => v.Time).FirstOrDefault();
        return held?.Value;
    }

    /// <summary>Lowest invert of the links with a section at the node; without any, the ground minus the highest section.</summary>
    private double GetBottom(SolverNode node)
    {
        var inverts = outgoing[node.Id].Where(l => sections[l.Id].HasGeometry).Select(l => l.UpstreamInvert)
            .Concat(incoming[node.Id].Where(l => sections[l.Id].HasGeometry).Select(l => l.DownstreamInvert))
            .ToList();
        if (inverts.Count > 0)
        {
            return inverts.Min();
        }

        var heights = outgoing[node.Id].Concat(incoming[node.Id]).Select(l => sections[l.Id].Height);
        return node.GroundElevation - heights.DefaultIfEmpty(NominalHeight).Max();
    }

    /// <summary>Upstream to downstream (Kahn); nodes on a loop come last, in input order.</summary>
    private void OrderNodes()
    {
        var remaining = inputs.Nodes.ToDictionary(n => n.Id, n => incoming[n.Id].Count(l => !string.IsNullOrEmpty(l.UpstreamNode)));
        var ready = new Queue<SolverNode>(inputs.Nodes.Where(n => remaining[n.Id] == 0));
        var done = new HashSet<string>();
        while (ready.Count > 0)
        {
            var node = ready.Dequeue();
            order.Add(node);
            done.Add(node.Id);
            foreach (var link in outgoing[node.Id].Where(l => !string.IsNullOrEmpty(l.DownstreamNode)))
            {
                if (--remaining[link.DownstreamNode] == 0)
                {
                    ready.Enqueue(nodes[link.DownstreamNode]);
                }
            }
        }

        var looped = inputs.Nodes.Where(n => !done.Contains(n.Id)).ToList();
        if (looped.Count > 0)
        {
            log.WriteLine($"Warning: nodes on a loop, routed without the loop's return flow: {string.Join(", ", looped.Select(n => n.Id))}.");
            order.AddRange(looped);
        }
    }

    /// <summary>Missing lists become empty, blank node ids null.</summary>
    private static void Normalize(SolverInputs inputs)
    {
        inputs.Nodes ??= new();
        inputs.Links ??= new();
        inputs.Catchments ??= new();
        inputs.FlowBoundaries ??= new();
        inputs.LevelBoundaries ??= new();
        inputs.RainBoundaries ??= new();
        inputs.ControlRules ??= new();
        foreach (var boundary in inputs.FlowBoundaries.Concat(inputs.LevelBoundaries).Concat(inputs.RainBoundaries))
        {
            boundary.Values ??= new();
        }

        foreach (var link in inputs.Links)
        {
            link.UpstreamNode = string.IsNullOrWhiteSpace(link.UpstreamNode) ? null : link.UpstreamNode;
            link.DownstreamNode = string.IsNullOrWhiteSpace(link.DownstreamNode) ? null : link.DownstreamNode;
        }

        foreach (var catchment in inputs.Catchments)
        {
            catchment.OutletNode = string.IsNullOrWhiteSpace(catchment.OutletNode) ? null : catchment.OutletNode;
        }
    }

    private void CheckNode(string nodeId, string owner, bool required = false)
    {
        if (string.IsNullOrEmpty(nodeId) ? required : !nodes.ContainsKey(nodeId))
        {
            throw new InvalidDataException($"The node '{nodeId}' of {owner} is not a node of the model.");
        }
    }

    internal double BottomOf(string nodeId) => string.IsNullOrEmpty(nodeId) ? 0 : bottoms[nodeId];

    /// <summary>Cross-section of a link: height H, full area (the link's volume / length, else H x H) and width.</summary>
    private sealed class Section
    {
        public Section(SolverLink link)
        {
            var height = Math.Max(link.UpstreamRoof - link.UpstreamInvert, link.DownstreamRoof - link.DownstreamInvert);
            var fullArea = link.Length > 0 && link.Volume > 0 ? link.Volume / link.Length : 0;
            HasGeometry = height > 0;
            Height = HasGeometry ? height : fullArea > 0 ? Math.Sqrt(fullArea) : NominalHeight;
            FullArea = fullArea > 0 ? fullArea : Height * Height;
            Width = FullArea / Height;
        }

        public bool HasGeometry { get; }
        public double Height { get; }
        public double FullArea { get; }
        public double Width { get; }

        public double UpstreamInvert(Solver solver, SolverLink link) =>
            HasGeometry ? link.UpstreamInvert : solver.BottomOf(link.UpstreamNode ?? link.DownstreamNode);

        public double DownstreamInvert(Solver solver, SolverLink link) =>
            HasGeometry ? link.DownstreamInvert : solver.BottomOf(link.DownstreamNode ?? link.UpstreamNode);
    }

    /// <summary>Values of one step.</summary>
    private sealed class StepState
    {
        public Dictionary<string, double> Inflow { get; } = new();
        public Dictionary<string, double> Through { get; } = new();
        public Dictionary<string, double> Flow { get; } = new();
        public Dictionary<string, double> Opening { get; } = new();
        public Dictionary<string, double> Depth { get; } = new();
        public Dictionary<string, double> Level { get; } = new();
        public Dictionary<string, double> Runoff { get; } = new();
        public Dictionary<string, double> RainRate { get; } = new();
        public double Outflow { get; set; }
        public int ActiveRules { get; set; }
    }
}
