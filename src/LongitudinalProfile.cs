/*
 * Defines a data model for a longitudinal profile: a container object holding lists of points,
 * gate points, links, nodes and text annotations, plus fluent extension methods that fill in point
 * fields. The extensions get the numeric point fields by passing raw values through a Quantity's
 * ConvertAndFormatToDisplayUnit, so a caller builds a point by chaining With calls and then adds
 * it to one of the container's lists. Newtonsoft.Json attributes on the point type control how
 * points are serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class LongitudinalProfile
    {
        /// <summary>
        /// Creates every list empty so callers can add to any of them at once; the public setters
        /// can still replace a list, including with null.
        /// </summary>
        public LongitudinalProfile()
        {
            Ground = new();
            Elevation = new();
            Water = new();
            MaxWater = new();
            Gates = new();
            LevelMeter = new();
            Links = new();
            Nodes = new();
            Annotations = new();
        }

        public List<LongitudinalProfileAnnotation> Annotations { get; set; }
        public List<LongitudinalProfilePoint> Ground { get; set; }
        public List<LongitudinalProfilePoint> Elevation { get; set; }
        /// <summary>
        /// Water, Gates and LevelMeter hold an array of points per element rather than single
        /// points, unlike Ground, Elevation and MaxWater.
        /// </summary>
        public List<LongitudinalProfilePoint[]> Water { get; set; }
        public List<LongitudinalProfilePoint> MaxWater { get; set; }
        public List<LongitudinalProfileGatePoint[]> Gates { get; set; }
        public List<LongitudinalProfilePoint[]> LevelMeter { get; set; }
        public List<LongitudinalProfileLink> Links { get; set; }
        public List<LongitudinalProfileNode> Nodes { get; set; }
    }

    public class LongitudinalProfileAnnotation
    {
        /// <summary>
        /// Copies the three values from the branch annotation; a null argument throws
        /// NullReferenceException here.
        /// </summary>
        public LongitudinalProfileAnnotation(ModelBranchAnnotation annotation)
        {
            X = annotation.X;
            Y = annotation.Y;
            Text = annotation.Text;
        }
        public string Text { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class LongitudinalProfileGatePoint : LongitudinalProfilePoint
    {
        public ClientFormattedDoubleValue Open { get; set; }
        public GateTypeEnum Type { get; set; }
    }
    public class LongitudinalProfileLink
    {
        public LongitudinalProfileLink(string name, double from, double to)
        {
            Name = name;
            From = from;
            To = to;
        }
        public string Name { get; set; }
        public double From { get; set; }
        public double To { get; set; }
    }

    public class LongitudinalProfileNode
    {
        public LongitudinalProfileNode(string name, double position)
        {
            Name = name;
            X = position;
        }
        public string Name { get; set; }
        public double X { get; set; }
    }

    public class LongitudinalProfilePoint
    {
        public double X { get; set; }
        /// <summary>
        /// With NullValueHandling.Ignore, Newtonsoft.Json leaves Y, Low or High out of the output
        /// when it is null rather than writing null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ClientFormattedDoubleValue Y { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ClientFormattedDoubleValue Low { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ClientFormattedDoubleValue High { get; set; }

        /// <summary>
        /// Newtonsoft.Json never writes or reads Id, so it exists only on the in-memory object.
        /// </summary>
        [JsonIgnore]
        public string Id { get; set; }
    }

    /// <summary>
    /// Each method sets one field on the given point and returns that same instance, so calls
    /// chain: point.WithCoordinate(12.5).WithId("a") leaves X at 12.5 and Id at "a".
    /// </summary>
    public static class LongitudinalProfilePointExtensions
    {
        public static LongitudinalProfilePoint WithCoordinate(this LongitudinalProfilePoint point, double position)
        {
            point.X = position;
            return point;
        }

        public static LongitudinalProfilePoint WithLow(this LongitudinalProfilePoint point, double? low, Quantity quantity)
        {
            var formattedLow = quantity.ConvertAndFormatToDisplayUnit(low, 10);
            // Delegates to the overload below, so both forms of WithLow end in the same
            // assignment.
            return point.WithLow(formattedLow);
        }

        public static LongitudinalProfilePoint WithLow(this LongitudinalProfilePoint point, ClientFormattedDoubleValue low)
        {
            point.Low = low;
            return point;
        }

        public static LongitudinalProfilePoint WithHigh(this LongitudinalProfilePoint point, double? high, Quantity quantity)
        {
            point.High = quantity.ConvertAndFormatToDisplayUnit(high, 10);
            return point;
        }

        public static LongitudinalProfilePoint WithYAxis(this LongitudinalProfilePoint point, double? y, Quantity quantity)
        {
            point.Y = quantity.ConvertAndFormatToDisplayUnit(y, 10);
            return point;
        }

        public static LongitudinalProfilePoint WithId(this LongitudinalProfilePoint point, string id)
        {
            point.Id = id;
            return point;
        }

        /// <summary>
        /// These two extend only the gate type, while WithCoordinate and the others return the base
        /// type, so gate calls must come first in a chain or the result must be cast back.
        /// </summary>
        public static LongitudinalProfileGatePoint WithType(this LongitudinalProfileGatePoint point, GateTypeEnum type)
        {
            point.Type = type;
            return point;
        }
        /// <summary>
        /// Unlike the other converting methods, open is a non-nullable double.
        /// </summary>
        public static LongitudinalProfileGatePoint WithOpen(this LongitudinalProfileGatePoint point, double open, Quantity quantity)
        {
            point.Open = quantity.ConvertAndFormatToDisplayUnit(open, 10);
            return point;
        }
    }
}
