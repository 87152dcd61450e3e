/*
 * Defines a text note with a horizontal offset X and a height Y, which ModelBranch keeps in its
 * Annotations list and persists with its configuration.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Annotations))]
	public class ModelBranchAnnotation
	{
		/// <summary>
		/// Default for Y, inside its allowed range of 0 to 100.
		/// </summary>
		public const double DEFAULT_HEIGHT = 90;

		/// <summary>
		/// Leaves Y at DEFAULT_HEIGHT; the three-argument constructor overwrites it.
		/// </summary>
		public ModelBranchAnnotation() { }

		public ModelBranchAnnotation(string text, double x, double y)
		{
			Text = text;
			X    = x;
			Y    = y;
		}

		[DataMember]
		[Required]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.AnnotationText))]
		public string Text { get; set; }

		[DataMember]
		[Required]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.OffsetInMeters))]
		public double X { get; set; }

		[DataMember]
		[Required]
		[Range(0, 100)]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HeightOnGraph))]
		public double Y { get; set; } = DEFAULT_HEIGHT;
	}
}
