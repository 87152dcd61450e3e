/*
 * Abstract storage tank node that adds invert, roof and ground elevations, a maximum volume and a
 * scalar volume time series to the water level series it inherits. Its merge copies each numeric
 * field whenever it differs from the incoming tank. Its validation adds the volume reference to
 * the checks of ModelEquipmentNode.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
	public abstract class ModelStorageTank : ModelEquipmentNode
	{
		public ModelStorageTank()
		{
			// Created before VolumeTimeSeries is set, since that setter writes into the
			// reference's Instance.
			VolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);

			VolumeTimeSeries = new ScalarTimeSeries {Source = new ModelScalarDataSource()};
		}

		[DataMember, ConfigurationPersistable, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.InvertElevation)), Required]
		public double InvertElevation { get; set; }

		[DataMember, ConfigurationPersistable, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.RoofElevation)), Required]
		public double RoofElevation { get; set; }

		[DataMember, ConfigurationPersistable, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.GroundElevation)), Required]
		public double GroundElevation { get; set; }

		[DataMember, ConfigurationPersistable, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.MaxVolume)), Required]
		public double MaxVolume { get; set; }

		/// <summary>
		///     Gets the time series of volume stored during the simulation
		/// </summary>
		public ScalarTimeSeries VolumeTimeSeries
		{
			get => VolumeTimeSeriesReference.Instance;
			set => VolumeTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Serialized under the public property's name, VolumeTimeSeries, with the volume quantity.
		/// </summary>
		[DataMember(Name = nameof(VolumeTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.VolumeStoredTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.Volume)]
		private ScalarTimeSeriesReference VolumeTimeSeriesReference { get; set; }

		/// <summary>
		///     Updates unsynchronized
		/// </summary>
		public override bool UpdateModelFields(ModelEquipment entity)
		{
			bool modified = base.UpdateModelFields(entity);

			ModelStorageTank model = entity as ModelStorageTank;

			// Unlike the base merge, these fields have no blank or zero guard, so an incoming tank
			// with MaxVolume 0 overwrites a current 500 and marks the tank modified.
			if (InvertElevation != model.InvertElevation)
			{
				InvertElevation = model.InvertElevation;
				modified        = true;
			}

			if (RoofElevation != model.RoofElevation)
			{
				RoofElevation = model.RoofElevation;
				modified      = true;
			}

			if (GroundElevation != model.GroundElevation)
			{
				GroundElevation = model.GroundElevation;
				modified        = true;
			}

			if (MaxVolume != model.MaxVolume)
			{
				MaxVolume = model.MaxVolume;
				modified  = true;
			}

			// True if the base merge or any of the four numeric fields changed something.
			return modified;
		}

		/// <summary>
		///     Called during validation
		/// </summary>
		/// <param name="context">The current validation context</param>
		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			// Runs after the base call, so the water level reference is checked before the volume
			// reference.
			context.CheckEntityReferenceIsNotNull(this, VolumeTimeSeriesReference);
		}
	}
}
