/*
 * Unit tests, run without a host, of the hydraulic model structure and of ControlRuleMergeService.
 * The structure tests build nodes, links and catchments in memory, round-trip them through
 * Serialize and Deserialize, and check the messages SetModel throws on bad input. The merge test
 * overlaps flow rules and gate rules on the same link and checks how the merge splits them.
 */
using FendaVia.Influx;
using FendaVia.Influx.Model.Hydraulic;

namespace Hydraulic.Tests;

/// <summary>Rules of the model structure and of the control rule merge.</summary>
public class ModelRulesTests
{
    /// <summary>
    /// Every node gets the same location; only the id differs.
    /// </summary>
    private static Node NewNode(string id) => new() { Id = id, Location = new Location { Longitude = 1, Latitude = 2 } };

    [Fact]
    public void StructureRoundTripResolvesLinkEndsById()
    {
        var structure = new HydraulicModelStructure();
        Node a = NewNode("A"), b = NewNode("B");
        // The link is given both its node objects and their ids.
        structure.SetModel(new[] { a, b },
            new[] { new Link { Id = "L", UpstreamNode = a, UpstreamNodeId = "A", DownstreamNode = b, DownstreamNodeId = "B", Length = 12 } },
            new[] { new Catchment { Id = "C" } });

        // After the round trip, the link's ends are the very node instances held by the copy,
        // found by id.
        var copy = HydraulicModelStructure.Deserialize(structure.Serialize());

        var link = copy.GetLinks("L").Single();
        Assert.Same(copy.GetNodes("A").Single(), link.UpstreamNode);
        Assert.Same(copy.GetNodes("B").Single(), link.DownstreamNode);
        Assert.Equal(12, link.Length);
        Assert.True(copy.ContainsCatchment("C"));
    }

    [Fact]
    public void SetModelRefusesDuplicatesAndLinksToUnknownNodes()
    {
        var structure = new HydraulicModelStructure();
        structure.SetModel(new[] { NewNode("B") }, Array.Empty<Link>(), Array.Empty<Catchment>());
        Node a = NewNode("A");

        // Each refused call has one kind of bad input: two nodes A, two links L, a link to a node
        // X that is not among the nodes, or two catchments C.
        Assert.Contains("Duplicate nodes", Assert.Throws<Exception>(() => structure.SetModel(new[] { a, NewNode("A") }, Array.Empty<Link>(), Array.Empty<Catchment>())).Message);
        Assert.Contains("Duplicate links", Assert.Throws<Exception>(() => structure.SetModel(new[] { a }, new[] { new Link { Id = "L" }, new Link { Id = "L" } }, Array.Empty<Catchment>())).Message);
        Assert.Contains("invalid links : L", Assert.Throws<Exception>(() => structure.SetModel(new[] { a }, new[] { new Link { Id = "L", DownstreamNode = NewNode("X") } }, Array.Empty<Catchment>())).Message);
        Assert.Contains("Duplicate catchments", Assert.Throws<Exception>(() => structure.SetModel(new[] { a }, Array.Empty<Link>(), new[] { new Catchment { Id = "C" }, new Catchment { Id = "C" } })).Message);
        Assert.Equal("B", structure.GetAllNodes().Single().Id); // a refused model replaces nothing
    }

    [Fact]
    public void MergeTrimsTheLowerPriorityRuleAroundTheHigherOne()
    {
        var t0 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // On link L the low rule (value 1.0, ranked 1) covers 0 to 10 h, and the high rule (2.0,
        // ranked 2) covers 5 to 8 h.
        var low = new FlowControlRule("L", new InfluxPeriodInterval(t0, t0.AddHours(10)), 1, 1.0);
        var high = new FlowControlRule("L", new InfluxPeriodInterval(t0.AddHours(5), t0.AddHours(8)), 2, 2.0);
        // This rule is on another link, so it overlaps nothing and stays whole.
        var other = new FlowControlRule("M", new InfluxPeriodInterval(t0, t0.AddHours(10)), 0, 3.0);
        var gate = new GatePositionControlRule("G", new InfluxPeriodInterval(t0, t0.AddHours(10)), 1, 40, PositionForcingRuleType.OpeningPercentage);
        var gateHigh = new GatePositionControlRule("G", new InfluxPeriodInterval(t0.AddHours(5), t0.AddHours(8)), 2, 60, PositionForcingRuleType.OpeningPercentage);

        // All rules are merged in one call, flow and gate rules together.
        var merged = new ControlRuleMergeService().Merge(new ControlRuleBase[] { low, high, other, gate, gateHigh }).ToList();

        // The rules on L come back in time order, as the tuples below expect.
        var onL = merged.Where(r => r.LinkId == "L").Select(r => ((r.StartTime - t0).TotalHours, (r.EndTime - t0).TotalHours, r.Value)).ToList();
        // The low rule is cut into 0 to 5 h and 8 to 10 h around the high one, which stays whole.
        Assert.Equal(new[] { (0d, 5d, 1.0), (5d, 8d, 2.0), (8d, 10d, 1.0) }, onL);
        Assert.Single(merged, r => r.LinkId == "M");
        // A trimmed gate rule keeps its forcing type.
        Assert.Equal(3, merged.OfType<GatePositionControlRule>().Count(r => r.OriginType == PositionForcingRuleType.OpeningPercentage));
    }
}
