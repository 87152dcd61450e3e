using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
	/// <summary>
	/// Configuration for an inflow element.
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.DryWeatherInflowElementConfiguration))]
	public class DryWeatherInflowElementConfiguration
	{
		/// <summary>
		/// Initializes a new instance of <see cref="DryWeatherInflowElementConfiguration"/>.
		/// </summary>
		public DryWeatherInflowElementConfiguration()
		{
		}

		/// <summary>
		/// Gets or sets the name of the area.
		/// </summary>
		[DataMember(Name = "AreaName")]
		[ConfigurationPersistable]
		[Required]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.AreaName))]
		public string AreaName { get; set; }

		/// <summary>
		/// Gets or sets the waste water volume time series mnemonic.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.WasteWaterVolumeMnemonic))]
		public string WasteWaterVolumeMnemonic { get; set; }

		/// <summary>
		/// Gets the waste water volume time series.
		/// </summary>
		public ScalarTimeSeries WasteWaterVolumeTimeSeries { get; set; }

		/// <summary>
		/// Gets or sets the default waste water volume.
		/// </summary>
		[DataMember(Name = "DefaultWasteWaterVolume")]
		[ConfigurationPersistable]
		[PositiveValue]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.DefaultWasteWaterVolume))]
		public double DefaultWasteWaterVolume { get; set; }

		/// <summary>
		/// Gets or sets the maximum age of a valid data.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[PositiveValue(true)]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.MaximumAgeOfTheData))]
		public int MaximumAgeOfTheDataDays { get; set; }

		/// <summary>
		/// Gets or sets the infiltration water volume time series mnemonic.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.InfiltrationWaterVolumeMnemonic))]
		public string InfiltrationWaterVolumeMnemonic { get; set; }

		/// <summary>
		/// Gets the infiltration water volume time series.
		/// </summary>
		public ScalarTimeSeries InfiltrationWaterVolumeTimeSeries { get; set; }

		/// <summary>
		/// Gets or sets the default infiltration water volume.
		/// </summary>
		[DataMember(Name = "DefaultInfiltrationWaterVolume")]
		[ConfigurationPersistable]
		[PositiveValue]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.DefaultInfiltrationWaterVolume))]
		public double DefaultInfiltrationWaterVolume { get; set; }
	}
}
