using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// Snapshot of the timing of one profile sample: sensor time, forecast time and arrival time,
    /// taken from a plain or forecast data sample.
    /// </summary>
    public class LongitudinalProfileTimeline
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudinalProfileTimeline"/> class.
        /// </summary>
        /// <param name="dataSample">The <see cref="DataSample{TTableField}"/>.</param>
        public LongitudinalProfileTimeline(DataSample<TableField> dataSample)
        {
            ValidationHelper.IsNotNull(dataSample);
            this.Time = dataSample.Time;
            // Defaults suit an observed sample, where forecast time equals sensor time and arrival
            // is the update time; a forecast sample overrides both below.
            this.ForecastTime = dataSample.Time;
            this.ArrivalTime = dataSample.UpdatedTime;
            if (dataSample is ForecastDataSample<TableField> forecastDataSample)
            {
                this.ArrivalTime = forecastDataSample.ArrivalTime;
                this.ForecastTime = forecastDataSample.Forecast.Time;
            }
        }

        /// <summary>
        /// Gets or sets the Forecast time.
        /// </summary>
        public DateTime ForecastTime { get; set; }

        /// <summary>
        /// Gets or sets the sensor time.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the arrival time.
        /// </summary>
        public DateTime ArrivalTime { get; set; }
    }
}
