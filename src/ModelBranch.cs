/*
 * Describes a hydraulic branch as configurable model equipment. It holds the identifiers of the
 * links it spans, its attached equipment, annotations, a maximum storage volume and four
 * simulation time series. Each series is exposed through a public property that reads and writes
 * the Instance of a private reference, and that reference is what gets serialized and persisted.
 * UpdateModelFields merges values from another branch. OnInitializeSimulation turns the link
 * identifiers into Link objects through the model structure. The validation overrides report an
 * empty or duplicated link list, an unset storage volume and duplicated attached equipment.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
	public abstract class ModelBranch : ModelEquipment
	{
		/// <summary>
		/// The references are created before the time series are assigned, because each time series
		/// setter writes into its reference's Instance. The speed reference has no property
		/// initializer, so this constructor is what makes SpeedTimeSeries usable.
		/// </summary>
		public ModelBranch()
		{
			VolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
			LevelTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
			FlowTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
			SpeedTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);

			// Each default series gets a model-backed data source: volume is a scalar series,
			// while level, flow and speed are key-value tables.
			VolumeTimeSeries = new ScalarTimeSeries {Source = new ModelScalarDataSource()};
			LevelTimeSeries = new KeyValueTableTimeSeries {Source = new ModelTableDataSource()};
			FlowTimeSeries = new KeyValueTableTimeSeries {Source = new ModelTableDataSource()};
			SpeedTimeSeries = new KeyValueTableTimeSeries {Source = new ModelTableDataSource()};
			LinksConfiguration = new Collection<string>();
			Equipments = new Collection<ModelAttachedEquipmentInfo>();
			Annotations = new Collection<ModelBranchAnnotation>();
		}

		/// <summary>
		/// Serialized under the public VolumeTimeSeries name, so the stored data keeps that name
		/// while the public property itself carries no DataMember.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember(Name = nameof(VolumeTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.Volume)]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.VolumeTimeSeries))]
		private ScalarTimeSeriesReference VolumeTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

		[ConfigurationPersistable]
		[DataMember(Name = nameof(FlowTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.VolumeFlow)]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FlowTimeSeries))]
		private EntityReference<KeyValueTableTimeSeries> FlowTimeSeriesReference { get; set; } = new EntityReference<KeyValueTableTimeSeries>(true);

		[ConfigurationPersistable]
		[DataMember(Name = nameof(LevelTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.WaterLevel)]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.LevelTimeSeries))]
		private EntityReference<KeyValueTableTimeSeries> LevelTimeSeriesReference { get; set; } = new EntityReference<KeyValueTableTimeSeries>(true);

		/// <summary>
		/// Raw link identifiers as configured; blank entries are tolerated here and dropped in
		/// OnInitializeSimulation.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember]
		[Required, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Links))]
		public Collection<string> LinksConfiguration { get; set; }

		/// <summary>
		///     Gets the <see cref="Link" /> referenced by this instance
		/// </summary>
		public Link[] Links { get; protected set; }

		[ConfigurationPersistable]
		[DataMember, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Equipments))]
		public Collection<ModelAttachedEquipmentInfo> Equipments { get; set; }

		[ConfigurationPersistable]
		[DataMember, LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Annotations))]
		public Collection<ModelBranchAnnotation> Annotations { get; set; }

		/// <summary>
		/// Zero is reported as a warning by OnValidate, and UpdateModelFields never copies a value
		/// of zero or below.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember]
		[PositiveValue, Required]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.MaximumStorageVolume))]
		public double MaximumStorageVolume { get; set; }

		/// <summary>
		///     Gets the time series of volume stored during the simulation. The volume is expressed in m3
		/// </summary>
		public ScalarTimeSeries VolumeTimeSeries
		{
			get => VolumeTimeSeriesReference.Instance;
			set => VolumeTimeSeriesReference.Instance = value;
		}

		/// <summary>
		///     Gets the time series of flow during the simulation
		/// </summary>
		public KeyValueTableTimeSeries FlowTimeSeries
		{
			get => FlowTimeSeriesReference.Instance;
			set => FlowTimeSeriesReference.Instance = value;
		}

		/// <summary>
		///     Gets the time series of water level  during the simulation
		/// </summary>
		public KeyValueTableTimeSeries LevelTimeSeries
		{
			get => LevelTimeSeriesReference.Instance;
			set => LevelTimeSeriesReference.Instance = value;
		}

		/// <summary>
		///     Gets the time series of water speed in m/s during the simulation
		/// </summary>
		public KeyValueTableTimeSeries SpeedTimeSeries
		{
			get => SpeedTimeSeriesReference.Instance;
			set => SpeedTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Persisted as SpeedTimeSeries, tagged with the speed quantity.
		/// </summary>
		[DataMember(Name = nameof(SpeedTimeSeries))]
		[ConfigurationPersistable]
		[StandardInfluxQuantity(StandardQuantities.Speed)]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.SpeedTimeSeries))]
		private EntityReference<KeyValueTableTimeSeries> SpeedTimeSeriesReference { get; set; }

		/// <summary>
		///     Updates unsynchronized
		/// </summary>
		public override bool UpdateModelFields(ModelEquipment entity)
		{
			base.UpdateModelFields(entity);

			// Only another branch contributes branch fields. Each collection replaces this one
			// only when it is non-empty, and it is assigned by reference, so both branches then
			// share the same collection object. Example: a source with MaximumStorageVolume 0 and
			// two annotations leaves the volume unchanged but takes its annotations.
			if (entity is ModelBranch model)
			{
				if (model.LinksConfiguration.Any())    LinksConfiguration = model.LinksConfiguration;
				if (model.Equipments.Any())            Equipments = model.Equipments;
				if (model.Annotations.Any())           Annotations = model.Annotations;
				if (model.MaximumStorageVolume > 0.00) MaximumStorageVolume = model.MaximumStorageVolume;
			}
			// Returns true whatever was copied, even when nothing changed or entity was not a
			// branch, and ignores the result of the base call.
			return true;
		}

		/// <summary>
		///     Called when the TUF is being initialized to prepare the simulation.
		///     <para>Refreshes <see cref="Links" /> from <see cref="LinksConfiguration" /></para>
		/// </summary>
		/// <param name="context">The context of the simulation initialization.</param>
		protected override void OnInitializeSimulation(SimulationInitializationContext context)
		{
			base.OnInitializeSimulation(context);

			// With a null list, Links keeps whatever it held before.
			if (LinksConfiguration != null)
			{
				// Blank identifiers are dropped before lookup; for example ["L1", " ", "L2"]
				// passes only L1 and L2 to GetLinks.
				var links = LinksConfiguration.Where(l => !String.IsNullOrWhiteSpace(l)).ToArray();

				// refresh links
				Links = GetModel().ModelStructure.GetLinks(links).ToArray();
			}
		}

		protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
		{
			base.OnInpectModelStructureForValidation(context);

			// Hands the configured link identifiers and the annotations to the context so they can
			// be checked against the model structure; a null link list is passed on as null.
			context.AddLinksIdentifiersToValidate(LinksConfiguration?.ToArray());
			context.AddAnnotationsToValidate(Annotations.ToArray());
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			context.CheckEntityReferenceIsNotNull(this, VolumeTimeSeriesReference, FlowTimeSeriesReference, SpeedTimeSeriesReference, LevelTimeSeriesReference);

			// An empty list is an error, while a null list is skipped by this check and the next.
			if (LinksConfiguration?.Count == 0) context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, HydraulicResourcesUI.BranchLinksListIsEmpty));

			if (MaximumStorageVolume == 0)
			{
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, HydraulicResourcesUI.MaximumStorageVolumeIsToDefaultValue));
			}

			// Grouping by identifier yields each repeated value once; for example ["A", "B", "A",
			// "A"] gives only A, and ["A", "A", "B", "B"] puts "A,B" into the message.
			var duplicates = (LinksConfiguration ?? new Collection<string>()).GroupBy(l => l).Where(g => g.Count() > 1).Select(x => x.Key);

			if (duplicates.Any())
			{
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, String.Format(HydraulicResourcesUI.BranchLinksListContainsDuplicates, String.Join(",", duplicates))));
			}
		}

		protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
		{
			base.OnValidate(context);

			// Check if equipment is duplicated and generate error. Entries without equipment are
			// reported by their own validation.
			var duplicatedEquipments = Equipments.Where(equipment => equipment.Equipment != null).GroupBy(equipment => equipment.Equipment).Where(group => group.Count() > 1).Select(group => group.Key);

			// Each duplicated equipment produces its own error naming it, so three copies of one
			// pump give one error and two duplicated pumps give two.
			if (duplicatedEquipments.Any())
			{
				foreach (var equ in duplicatedEquipments)
				{
					context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, String.Format(HydraulicResourcesUI.BranchEquipmentDuplicationError, equ.Name)));
				}
			}
		}
	}
}
