/*
 * Base for equipment modelled as a link. It adds a scalar flow time series, reached through a
 * private serialized reference. During structure inspection it registers its own ExternalId as a
 * link identifier to validate.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
	public abstract class ModelEquipmentLink : ModelEquipment
	{
		/// <summary>
		/// The reference is created first because the FlowTimeSeries setter writes into its
		/// Instance.
		/// </summary>
		public ModelEquipmentLink()
		{
			FlowTimeSeriesReference = new ScalarTimeSeriesReference(true);

			FlowTimeSeries = new ScalarTimeSeries {Source = new ModelScalarDataSource()};
		}

		/// <summary>
		///     Gets the time series of flow during the simulation
		/// </summary>
		public ScalarTimeSeries FlowTimeSeries
		{
			get => FlowTimeSeriesReference.Instance;
			set => FlowTimeSeriesReference.Instance = value;
		}

		[DataMember(Name = nameof(FlowTimeSeries))]
		[ConfigurationPersistable, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FlowTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.VolumeFlow)]
		private ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; }

		protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
		{
			base.OnInpectModelStructureForValidation(context);

			// The equipment's own ExternalId, rather than a list, is what gets checked against the
			// model's links.
			context.AddLinksIdentifiersToValidate(ExternalId); 
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			context.CheckEntityReferenceIsNotNull(this, FlowTimeSeriesReference);
		}
	}
}
