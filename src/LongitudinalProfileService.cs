/*
 * Builds a longitudinal profile of one model branch over a time window: static geometry laid out
 * along the cumulative length of its links, plus per-time-step series for water level, gate
 * openings, level meters, speed, flow and storage volume. GetProfileData runs every step, and the
 * order matters. The level series samples become the timeline, and its times are the grid onto
 * which gate and meter series are resampled. GetStructure produces the node positions that anchor
 * equipment offsets and cap annotations. It also produces the Elevation points whose ids
 * GetWaterPoints uses to look up each node's water level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic;

public class LongitudinalProfileService : ILongitudinalProfileService
{
	private readonly IQuantityService quantityService;

	public LongitudinalProfileService(IQuantityService quantityService)
	{
		this.quantityService = quantityService;
	}

	public LongitudinalProfileResult GetProfileData(ModelBranch branch, DateTime startDate, DateTime endDate)
	{
		startDate.HasNoMillisecond();
		endDate.HasNoMillisecond();
		startDate.IsUtcDateTime();
		endDate.IsUtcDateTime();
		endDate.IsGreaterThan(startDate);
		branch.IsNotNull();
		// The null-conditional reads only protect the display symbols; levelQuantity is also
		// passed to every point builder that converts elevations.
		var speedQuantity = branch.SpeedTimeSeries?.Quantity;
		var flowQuantity = branch.FlowTimeSeries?.Quantity;
		var levelQuantity = branch.LevelTimeSeries?.Quantity;
		var volumeQuantity = branch.VolumeTimeSeries?.Quantity;
		var percentageQuantity = quantityService.GetQuantity(StandardQuantities.Percentage);
		LongitudinalProfileResult result = new LongitudinalProfileResult {
			Id = branch.Id, Title = branch.Name, Description = branch.Description
		};
		result.SpeedQuantitySymbol = speedQuantity?.DisplayConfiguration?.DisplayUnit?.Symbol;
		result.FlowQuantitySymbol = flowQuantity?.DisplayConfiguration?.DisplayUnit?.Symbol;
		result.WaterElevationQuantitySymbol = levelQuantity?.DisplayConfiguration?.DisplayUnit?.Symbol;

		// get branch quantities
		var levelDataSamples = branch.LevelTimeSeries.GetBestDataSamples(startDate.ToUniversalTime(), endDate.ToUniversalTime());
		// The timeline has one entry per level sample, so the gate and level meter lists built
		// below also hold one array per timeline entry.
		result.Timeline = GetTimeline(levelDataSamples);
		result.LongitudinalProfile = GetStructure(branch, levelQuantity);

		// With no nodes the cap is 0, so only annotations at X <= 0 survive.
		var lastNodePosition = result.LongitudinalProfile.Nodes.Count > 0 ? result.LongitudinalProfile.Nodes.Max(node => node.X) : 0;
		result.LongitudinalProfile.Annotations = GetAnnotations(branch.Annotations, lastNodePosition);

		result.LongitudinalProfile.Gates = GetGatePoints(branch.Equipments.Where(x => x.Equipment is RectangularGate).ToCollection(), result.LongitudinalProfile.Nodes, result.Timeline.Select(x => x.Time).ToList(), startDate, endDate, levelQuantity);
		result.LongitudinalProfile.LevelMeter = GetLevelMeterPoints(branch.Equipments.Where(x => CanUseEntityForDisplayLevel(x.Equipment)).ToCollection(), result.LongitudinalProfile.Nodes, result.Timeline.Select(x => x.Time).ToList(), startDate, endDate, levelQuantity);

		// get river attached variables
		result.LongitudinalProfile.Water = GetWaterPoints(levelDataSamples, result.LongitudinalProfile.Elevation, levelQuantity);
		// Runs after Water because it folds every time step of that list into one envelope.
		result.LongitudinalProfile.MaxWater = GetMaxWater(result.LongitudinalProfile.Water);

		// Speed and Flow are read from their own series and placed at link midpoints, so their
		// step counts need not match the timeline.
		result.Speed = GetDataSamples(branch.SpeedTimeSeries, branch.Links, startDate, endDate);
		result.Flow = GetDataSamples(branch.FlowTimeSeries, branch.Links, startDate, endDate);

		(result.Volume, result.VolumePercentage) = GetBranchVolumes(branch, startDate, endDate, volumeQuantity, percentageQuantity);
		return result;
	}

	/// <summary>
	/// Each valid, non-missing volume sample gives one entry in both arrays, so the two arrays stay
	/// index-aligned. The ratio is the volume over MaximumStorageVolume, for example 250 / 1000 =
	/// 0.25, before conversion to the percentage display unit. A capacity of zero or below yields 0
	/// instead of dividing.
	/// </summary>
	private static (ClientFormattedDoubleValue[] volumes, ClientFormattedDoubleValue[] percentages) GetBranchVolumes(ModelBranch branch, DateTime startDate, DateTime endDate, Quantity volumeQuantity, Quantity percentageQuantity)
	{
		var query = new IntervalTimeSeriesQuery(startDate, endDate);
		var volumes = new List<ClientFormattedDoubleValue>();
		var percentages = new List<ClientFormattedDoubleValue>();
		foreach (var doubleDataSample in branch.VolumeTimeSeries.GetDataSamples(query).Where(ds => ds.IsValidAndNotMissing()))
		{
			volumes.Add(volumeQuantity.ConvertAndFormatToDisplayUnit(doubleDataSample.Value, 10));
			var percentage = branch.MaximumStorageVolume > 0 ? doubleDataSample.Value / branch.MaximumStorageVolume : 0;
			percentages.Add(percentageQuantity.ConvertAndFormatToDisplayUnit(percentage, 10));
		}

		return (volumes.ToArray(), percentages.ToArray());
	}

	/// <summary>
	/// True only for a SensorWithLevel whose HeightTimeSeries is set; other entity types fail the
	/// type pattern.
	/// </summary>
	private static bool HasHeightTimeSeries(InfluxEntity entity) => entity is SensorWithLevel { HeightTimeSeries: { } };

	private List<LongitudinalProfileAnnotation> GetAnnotations(Collection<ModelBranchAnnotation> branchAnnotations, double lastNodePosition)
	{
		// Drops annotations that lie beyond the furthest node, for example one at X 1250 when the
		// last node sits at 1200.
		return branchAnnotations.Where(annotation => annotation.X <= lastNodePosition).Select(x => new LongitudinalProfileAnnotation(x)).ToList();
	}

	/// <summary>
	/// Walks the links in order and accumulates their lengths as the X axis, adding ground, conduit
	/// (invert to roof) and node entries for each downstream node. An upstream entry is added only
	/// when the upstream ground elevation differs from the previous downstream node's. This avoids
	/// duplicating a shared node and draws a near-vertical step at the junction. For example, with
	/// links of 100 and 50, a mismatch at the second link adds points at 100.0001 next to the ones
	/// at 100.
	/// </summary>
	private LongitudinalProfile GetStructure(ModelBranch branch, Quantity waterElevationQuantity)
	{
		var structure = new LongitudinalProfile();
		var cumulateLength = 0d;
		Node previousNode = null;
		for (int index = 0; index < branch.Links.Length; index++)
		{
			Link link = branch.Links[index];
			if (link.UpstreamNode.GroundElevation != previousNode?.GroundElevation)
			{
				var upStreamNodeCoordinate = previousNode == null
					? 0
					: cumulateLength + .0001; // this is equivalent to reducing the length of link by .0001, which is negligible compared to typical lengths (< 10^4)
				var groundPoint = new LongitudinalProfilePoint()
					.WithCoordinate(upStreamNodeCoordinate)
					.WithLow(link.UpstreamRoof, waterElevationQuantity)
					.WithHigh(link.UpstreamNode.GroundElevation, waterElevationQuantity)
					.WithId(link.UpstreamNode.Id);

				structure.Ground.Add(groundPoint);
				var elevationPoint = new LongitudinalProfilePoint()
					.WithCoordinate(upStreamNodeCoordinate)
					.WithLow(link.UpstreamInvert, waterElevationQuantity)
					.WithHigh(link.UpstreamRoof, waterElevationQuantity)
					.WithId(link.UpstreamNode.Id);
				structure.Elevation.Add(elevationPoint);
				structure.Nodes.Add(new LongitudinalProfileNode(link.UpstreamNode.Id, upStreamNodeCoordinate));
			}

			// LinksConfiguration is read with the same index as Links, so the two arrays must line
			// up one to one.
			structure.Links.Add(new LongitudinalProfileLink(branch.LinksConfiguration[index], cumulateLength, cumulateLength + link.Length));
			cumulateLength += link.Length;
			var downStreamGroundPoint = new LongitudinalProfilePoint()
				.WithCoordinate(position: cumulateLength)
				.WithLow(link.DownstreamRoof, waterElevationQuantity)
				.WithHigh(link.DownstreamNode.GroundElevation, waterElevationQuantity)
				.WithId(link.DownstreamNode.Id);
			structure.Ground.Add(downStreamGroundPoint);
			var downStreamElevationPoint = new LongitudinalProfilePoint()
				.WithCoordinate(cumulateLength)
				.WithLow(link.DownstreamInvert, waterElevationQuantity)
				.WithHigh(link.DownstreamRoof, waterElevationQuantity)
				.WithId(link.DownstreamNode.Id);
			structure.Elevation.Add(downStreamElevationPoint);
			structure.Nodes.Add(new LongitudinalProfileNode(link.DownstreamNode.Id, cumulateLength));
			previousNode = link.DownstreamNode;
		}

		return structure;
	}

	/// <summary>
	/// Level meter samples are fetched once for all meters up front; each timeline step then
	/// produces one array holding whatever meter points are valid at that step.
	/// </summary>
	private List<LongitudinalProfilePoint[]> GetLevelMeterPoints(Collection<ModelAttachedEquipmentInfo> attachedEquipmentInfos, IEnumerable<LongitudinalProfileNode> nodes, IEnumerable<DateTime> timeSteps, DateTime startDate, DateTime endDate, Quantity waterElevationQuantity)
	{
		var points = new List<LongitudinalProfilePoint[]>();
		if (attachedEquipmentInfos == null || attachedEquipmentInfos.Count == 0) return points;

		var longitudinalProfileLevelMetersSamples = new LongitudinalProfileLevelMetersSamples(attachedEquipmentInfos, startDate, endDate);
		foreach (var timeStep in timeSteps)
		{
			points.Add(CreateTimeStepPoints(attachedEquipmentInfos, nodes, longitudinalProfileLevelMetersSamples, timeSteps, timeStep, waterElevationQuantity));
		}

		return points;
	}

	/// <summary>
	/// Resamples each meter's stored samples onto the full step grid, then keeps only the point for
	/// this step. Meters with no usable value at this step are left out, so array lengths can vary
	/// between steps.
	/// </summary>
	private LongitudinalProfilePoint[] CreateTimeStepPoints(Collection<ModelAttachedEquipmentInfo> attachedEquipmentInfos, IEnumerable<LongitudinalProfileNode> nodes, LongitudinalProfileLevelMetersSamples longitudinalProfileLevelMetersSamples, IEnumerable<DateTime> timeSteps, DateTime timeStep, Quantity waterElevationQuantity)
	{
		var points = new List<LongitudinalProfilePoint>();
		foreach (var modelAttachedEquipmentInfo in attachedEquipmentInfos)
		{
			// Nodes are matched by name; when no node matches, the null node makes ComputeOffset
			// use the equipment offset alone.
			var node = nodes.FirstOrDefault(n => n.Name == modelAttachedEquipmentInfo.Node);
			var dataSamples = longitudinalProfileLevelMetersSamples.GetDataSamples(modelAttachedEquipmentInfo.Equipment.Id);
			var resampledDataSamples = ResampleData(dataSamples, timeSteps);
			var point = CreateEquipmentPoint(resampledDataSamples, timeStep, modelAttachedEquipmentInfo, node, waterElevationQuantity);
			if (point != null) points.Add(point);
		}

		return points.ToArray();
	}

	private LongitudinalProfilePoint CreateEquipmentPoint(List<DataSample<double>> equipmentDataSamples, DateTime timeStep, ModelAttachedEquipmentInfo modelAttachedEquipmentInfo, LongitudinalProfileNode node, Quantity waterElevationQuantity)
	{
		// Picks the latest resampled value at or before this step. Because ResampleData skips grid
		// times with no new source sample, this carries the previous value forward across such
		// gaps.
		var levelDataSample = equipmentDataSamples.LastOrDefault(x => x.Time <= timeStep);
		if (levelDataSample == null || !levelDataSample.IsValidAndNotMissing() ||
			!CanUseEntityForDisplayLevel(modelAttachedEquipmentInfo.Equipment)) return null;

		var offsetX = ComputeOffset(modelAttachedEquipmentInfo, node);
		LongitudinalProfilePoint profilePointMeter = new LongitudinalProfilePoint
		{
			X = offsetX
		};
		if (modelAttachedEquipmentInfo.Equipment is SensorWithLevel sensorWithLevel && HasHeightTimeSeries(sensorWithLevel))
		{
			// Height readings are shifted by the sensor's ZeroElevation, for example 1.2 + 98.5 =
			// 99.7. Level readings are plotted as they are.
			profilePointMeter = profilePointMeter.WithYAxis(levelDataSample.Value + sensorWithLevel.ZeroElevation, waterElevationQuantity);
		}
		else
		{
			profilePointMeter = profilePointMeter.WithYAxis(levelDataSample.Value, waterElevationQuantity);
		}

		return profilePointMeter;
	}

	/// <summary>
	/// Each gate's position series is fetched and resampled only on its first use and then served
	/// from dataSampleDic for later steps. Gates are looked up by id, so two entries for the same
	/// gate share one cached series.
	/// </summary>
	private List<LongitudinalProfileGatePoint[]> GetGatePoints(Collection<ModelAttachedEquipmentInfo> gates, IEnumerable<LongitudinalProfileNode> nodes,
		IEnumerable<DateTime> timeSteps, DateTime startDate, DateTime endDate, Quantity waterElevationQuantity)
	{
		var points = new List<LongitudinalProfileGatePoint[]>();
		if (!gates.Any()) return points;

		var dataSampleDic = new Dictionary<Guid, List<DataSample<double>>>();
		foreach (var timeStep in timeSteps)
		{
			var profilePoints = new List<LongitudinalProfilePoint>();
			foreach (var equipment in gates)
			{
				var node = nodes.FirstOrDefault(n => n.Name == equipment.Node);
				var rectangularGate = (RectangularGate)equipment.Equipment;
				List<DataSample<double>> equipmentDataSamples = null;
				if (!dataSampleDic.TryGetValue(rectangularGate.Id, out equipmentDataSamples))
				{
					var dataSamples = rectangularGate.GatePercentPositionTimeSeries.GetBestDataSamples(startDate, endDate);
					equipmentDataSamples = ResampleData(dataSamples, timeSteps);
					dataSampleDic.Add(rectangularGate.Id, equipmentDataSamples);
				}

				var positionDataSample = equipmentDataSamples.LastOrDefault(x => x.Time <= timeStep);
				if (positionDataSample == null || !positionDataSample.IsValidAndNotMissing()) continue;
				var maxHeight = rectangularGate.LowInvert + rectangularGate.OrificeHeight;
				// The position value is scaled across the orifice height above the low invert. For
				// example, 0.4 with OrificeHeight 2 and LowInvert 100 gives an opening at 100.8,
				// within a frame from 100 to 102.
				var y = positionDataSample.Value * rectangularGate.OrificeHeight + rectangularGate.LowInvert;
				// Gates opening Up are drawn as Overflow; every other direction becomes Orifice.
				var gateType = rectangularGate.OpeningDirection == OpeningDirectionEnum.Up ? GateTypeEnum.Overflow : GateTypeEnum.Orifice;
				var xAxis = ComputeOffset(equipment, node);
				var gatePoint = new LongitudinalProfileGatePoint()
					.WithOpen(y, waterElevationQuantity)
					.WithType(gateType)
					.WithCoordinate(xAxis)
					.WithLow(rectangularGate.LowInvert, waterElevationQuantity)
					.WithHigh(maxHeight, waterElevationQuantity);
				profilePoints.Add(gatePoint);
			}

			// The list is typed as base points, so OfType narrows it back to gate points for the
			// result array.
			points.Add(profilePoints.OfType<LongitudinalProfileGatePoint>().ToArray());
		}

		return points;
	}

	private List<LongitudinalProfileTimeline> GetTimeline(DataSample<TableField>[] samples)
	{
		return samples.Select(x => new LongitudinalProfileTimeline(x)).ToList();
	}

	private List<LongitudinalProfilePoint[]> GetWaterPoints(DataSample<TableField>[] levelDataSamples, List<LongitudinalProfilePoint> elevations, Quantity waterElevationQuantity)
	{
		var points = new List<LongitudinalProfilePoint[]>();
		foreach (var sample in levelDataSamples)
		{
			var profilePoints = new List<LongitudinalProfilePoint>();
			foreach (var point in elevations)
			{
				// Each elevation point carries its node id, which keys the level table row; column
				// 1 holds the level. Nodes missing from a step's table are skipped, so step arrays
				// can differ in length.
				var row = sample.Value.GetRowFromKey(point.Id);
				if (row == null) continue;
				var waterLevel = Convert.ToDouble(row[1]);
				var waterPoint = new LongitudinalProfilePoint()
					.WithCoordinate(point.X)
					.WithLow(point.Low)
					.WithHigh(waterLevel, waterElevationQuantity);
				profilePoints.Add(waterPoint);
			}

			points.Add(profilePoints.ToArray());
		}

		return points;
	}

	private List<LongitudinalProfilePoint> GetMaxWater(List<LongitudinalProfilePoint[]> waterPoints)
	{
		// Groups every step's water points by X position and keeps the highest water value at each
		// position. For example, highs of 3.1 and 3.4 at X 100 give 3.4.
		var mergePoints = waterPoints.SelectMany(x => x).GroupBy(x => x.X);
		return mergePoints.Select(x => new LongitudinalProfilePoint { X = x.Key, Y = x.MaxBy(z => z.High.Value).High}).ToList();
	}

	/// <summary>
	/// Turns a time-sorted source into samples stamped with grid times. For each grid time it takes
	/// the last source sample not after it, and each source sample is consumed only once. A grid
	/// time with no new source sample yields no entry. For example, a source at 10:00 and 10:07 on
	/// a grid of 10:00, 10:05 and 10:10 gives entries at 10:00 and 10:10 only.
	/// </summary>
	private List<DataSample<double>> ResampleData(DataSample<double>[] dataSamplesSource, IEnumerable<DateTime> timeSteps)
	{
		var index = 0;
		var resampleData = new List<DataSample<double>>();
		foreach (var timeStep in timeSteps)
		{
			DataSample<double> sample = null;
			while (index < dataSamplesSource.Length && dataSamplesSource[index].Time <= timeStep)
			{
				sample = dataSamplesSource[index].DuplicateWithTime(timeStep);
				index++;
			}

			if (sample != null) resampleData.Add(sample);
		}

		return resampleData;
	}

	private List<LongitudinalProfilePoint[]> GetDataSamples(KeyValueTableTimeSeries timeSeries, Link[] links, DateTime startDate, DateTime endDate)
	{
		startDate.HasNoMillisecond();
		endDate.HasNoMillisecond();
		var samples = timeSeries.GetBestDataSamples(startDate, endDate);
		// An empty series gives an empty list rather than an error.
		if (!samples.Any()) return new List<LongitudinalProfilePoint[]>();
		return ConvertToPoints(samples, links, timeSeries.Quantity);
	}

	/// <summary>
	/// Places each link's value at its midpoint along the cumulative length, for example 50 and 125
	/// for links of 100 and 50. The first point is then moved to 0 and the last to the full length
	/// (150 here), so the curve spans the whole branch. Links missing from a step's table still add
	/// their length.
	/// </summary>
	private List<LongitudinalProfilePoint[]> ConvertToPoints(DataSample<TableField>[] samples, Link[] links, Quantity quantity)
	{
		var points = new List<LongitudinalProfilePoint[]>();
		foreach (var sample in samples)
		{
			var profilePoints = new List<LongitudinalProfilePoint>();
			var cumulativeLength = 0d; // distance vector
			foreach (var link in links)
			{
				var row = sample.Value.GetRowFromKey(link.Id);
				if (row == null) { cumulativeLength += link.Length; continue; }
				var linkData = Convert.ToDouble(row[1]);
				var xAxis = cumulativeLength + link.Length / 2; // middle of link
				var point = new LongitudinalProfilePoint().WithCoordinate(xAxis).WithYAxis(linkData, quantity);
				profilePoints.Add(point); // some times this kind of situation link count is greater than profiles count isue #37171
				cumulativeLength += link.Length;
			}

			if (profilePoints.Any())
			{
				profilePoints[profilePoints.Count - 1].X = cumulativeLength; // custom cut first and last point
				profilePoints[0].X = 0;
			}

			points.Add(profilePoints.ToArray());
		}

		return points;
	}

	/// <summary>
	/// Holds each level meter's valid samples for the window, keyed by equipment id. It reads the
	/// height series when the sensor has one and the level series otherwise.
	/// </summary>
	private sealed class LongitudinalProfileLevelMetersSamples
	{
		private readonly Dictionary<Guid, DataSample<double>[]> equipmentDataSamplesDictionary = new Dictionary<Guid, DataSample<double>[]>();

		public LongitudinalProfileLevelMetersSamples(Collection<ModelAttachedEquipmentInfo> attachedEquipmentInfos, DateTime startDate, DateTime endDate)
		{
			foreach (ModelAttachedEquipmentInfo modelAttachedEquipmentInfo in attachedEquipmentInfos)
			{
				var sensorWithLevel = modelAttachedEquipmentInfo.Equipment as SensorWithLevel;
				var levelDataSamples = (sensorWithLevel != null && HasHeightTimeSeries(sensorWithLevel)
					? sensorWithLevel.HeightTimeSeries
					: sensorWithLevel.LevelTimeSeries).GetDataSamples(startDate, endDate, true).Where(ds => ds.IsValidAndNotMissing()).ToArray();

				equipmentDataSamplesDictionary.Add(sensorWithLevel.Id, levelDataSamples);
			}
		}

		public DataSample<double>[] GetDataSamples(Guid id)
		{
			// An unknown id gives an empty array, which resamples to nothing and therefore yields
			// no meter point.
			if (!equipmentDataSamplesDictionary.TryGetValue(id, out var samples)) return Array.Empty<DataSample<double>>();
			return samples;
		}
	}

	/// <summary>
	/// Only level or flow meters qualify, and only when they carry a height series or a level
	/// series.
	/// </summary>
	private bool CanUseEntityForDisplayLevel(InfluxEntity entity)
	{
		return (entity is LevelMeter or FlowMeter) && (HasHeightTimeSeries(entity) || CanBeProcessedWithLevelTimeSeries(entity));
	}

	private bool CanBeProcessedWithLevelTimeSeries(InfluxEntity entity)
	{
		return entity is SensorWithLevel { LevelTimeSeries: { } };
	}

	/// <summary>
	/// The equipment offset is measured from its node's X position, for example 300 + 12 = 312.
	/// Without a node, the offset is used as an absolute position.
	/// </summary>
	private double ComputeOffset(ModelAttachedEquipmentInfo equipment, LongitudinalProfileNode referenceNode)
	{
		if (referenceNode == null) return equipment.OffsetInMeters;
		return equipment.OffsetInMeters + referenceNode.X;
	}
}
