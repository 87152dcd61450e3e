/*
 * Base for equipment modelled as a node. It adds a scalar water level time series kept in a
 * private serialized reference, and registers its ExternalId as a node identifier during structure
 * inspection.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
	public abstract class ModelEquipmentNode : ModelEquipment
	{
		public ModelEquipmentNode()
		{
			// Must come before the WaterLevelTimeSeries assignment, whose setter writes into this
			// reference's Instance.
			WaterLevelTimeSeriesReference = new ScalarTimeSeriesReference(true);

			WaterLevelTimeSeries = new ScalarTimeSeries {Source = new ModelScalarDataSource()};
		}

		/// <summary>
		///     Gets the time series of water level during the simulation
		/// </summary>
		public ScalarTimeSeries WaterLevelTimeSeries
		{
			get => WaterLevelTimeSeriesReference.Instance;
			set => WaterLevelTimeSeriesReference.Instance = value;
		}

		[DataMember(Name = nameof(WaterLevelTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.WaterLevelTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.WaterLevel)]
		private ScalarTimeSeriesReference WaterLevelTimeSeriesReference { get; set; }

		protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
		{
			base.OnInpectModelStructureForValidation(context);

			// Unlike ModelEquipmentLink, the identifier is submitted as a node, not a link.
			context.AddNodesIdentifiersToValidate(ExternalId);
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			// Adds the water level reference to whatever the base validation checks.
			context.CheckEntityReferenceIsNotNull(this, WaterLevelTimeSeriesReference);
		}
	}
}
