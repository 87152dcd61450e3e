/*
 * Links dry weather inflow areas to the scalar time series for their waste water and infiltration
 * volumes, named by mnemonic. During structure validation, every non-empty mnemonic is registered
 * to be checked against the store's named scalar time series. At simulation initialization, the
 * same mnemonics are resolved into series references stored on each element. Both steps draw on
 * one helper that keeps only scalar time series with a non-empty mnemonic.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
	/// <summary>
	/// Implements a configuration for dry weather inflows.
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.DryWeatherInflowConfiguration))]
	public class DryWeatherInflowConfiguration : HydraulicModelElement
	{
		/// <summary>
		/// Initializes a new instance of <see cref="DryWeatherInflowConfiguration"/>.
		/// </summary>
		public DryWeatherInflowConfiguration()
		{
			// Starts empty, so the validation and initialization loops can run before any area has
			// been added.
			this.DryWeatherInflowElementConfigurations = new Collection<DryWeatherInflowElementConfiguration>();
		}

		/// <summary>
		/// Gets or sets the dry weather inlet elements.
		/// </summary>
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.DryWeatherInflowElementConfigurations))]
		[DataMember]
		[ConfigurationPersistable]
		public Collection<DryWeatherInflowElementConfiguration> DryWeatherInflowElementConfigurations { get; set; }

		/// <inheritdoc />
		protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
		{
			base.OnInpectModelStructureForValidation(context);
			var timeSeries = this.GetAllScalarTimeSeries(context.EntityStore);
			// Empty mnemonics are filtered out first, so an area with no waste water series is not
			// reported as unresolved.
			context.AddEntitiesMnemonicsToCheck(timeSeries, this.DryWeatherInflowElementConfigurations.Where(x => !string.IsNullOrEmpty(x.WasteWaterVolumeMnemonic)).Select(x => x.WasteWaterVolumeMnemonic));
			context.AddEntitiesMnemonicsToCheck(timeSeries, this.DryWeatherInflowElementConfigurations.Where(x => !string.IsNullOrEmpty(x.InfiltrationWaterVolumeMnemonic)).Select(x => x.InfiltrationWaterVolumeMnemonic));
		}

		/// <inheritdoc />
		protected override void OnInitializeSimulation(SimulationInitializationContext context)
		{
			base.OnInitializeSimulation(context);
			var allEntities = this.GetAllScalarTimeSeries(context.EntityStore.Entities);
			foreach (var element in this.DryWeatherInflowElementConfigurations)
			{
				if (!string.IsNullOrEmpty(element.WasteWaterVolumeMnemonic))
				{
					// First throws InvalidOperationException when no named scalar series matches,
					// which aborts initialization. When several series share the mnemonic, the
					// first one in store order wins.
					element.WasteWaterVolumeTimeSeries = allEntities.First(x => x.Mnemonic == element.WasteWaterVolumeMnemonic);
				}
				else
				{
					// Clears any series resolved by an earlier initialization, so an area whose
					// mnemonic was removed falls back to having no series.
					element.WasteWaterVolumeTimeSeries = null;
				}

				if (!string.IsNullOrEmpty(element.InfiltrationWaterVolumeMnemonic))
				{
					element.InfiltrationWaterVolumeTimeSeries = allEntities.First(x => x.Mnemonic == element.InfiltrationWaterVolumeMnemonic);
				}
				else
				{
					// Same reset for the infiltration series.
					element.InfiltrationWaterVolumeTimeSeries = null;
				}
			}
		}

		private IEnumerable<ScalarTimeSeries> GetAllScalarTimeSeries(IReadOnlyList<EntityBase> entityStore)
		{
			// The query is lazy, so each First call above scans the entity list again.
			return entityStore.OfType<ScalarTimeSeries>().Where(x => !string.IsNullOrEmpty(x.Mnemonic));
		}
	}
}
