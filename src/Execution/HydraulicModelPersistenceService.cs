/*
 * Splits a hydraulic model run's time series values at the time of forecast and saves them as
 * observed or forecast samples. The public save method filters both the scalar and the key-value
 * series into observed and forecast collections. It then starts up to four save tasks at once and
 * waits for all of them. Each save task writes through its time series manager, logs how long the
 * write took, and records the saved time range on a compute dispatcher that is shared by all of
 * the tasks. The dispatcher is created for the model name and disposed when the run ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelPersistenceService : IHydraulicModelPersistenceService
    {
        /// <summary>
        /// One trace source is shared by every instance and is used only to log the duration of
        /// each save.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        private readonly ITimeSeriesManager timeSeriesManager;
        private readonly ITimeSeriesForecastDataManager forecastTimeSeriesManager;
        private readonly IComputeDispatcherFactory computeDispatcherFactory;

        public HydraulicModelPersistenceService( IExecutionEntityStore executionEntityStore,
        IComputeDispatcherFactory computeDispatcherFactory)
        {
            _ = executionEntityStore.IsNotNull();
            _ = computeDispatcherFactory.IsNotNull();
            
            // Both managers are looked up once here, after the null checks, and reused by every
            // save.
            this.timeSeriesManager = executionEntityStore.GetService<ITimeSeriesManager>();
            this.forecastTimeSeriesManager = executionEntityStore.GetService<ITimeSeriesForecastDataManager>();
            this.computeDispatcherFactory = computeDispatcherFactory;
        }

    
        public async Task SaveTimeSeriesDataSamplesAsync(HydraulicRunPersistenceQuery query, CancellationToken cancellationToken = default)
        {
            // This dispatcher is shared by all of the concurrent save tasks below, so they all
            // register their computes on the same instance.
            IComputeDispatcher? dispatcher = this.computeDispatcherFactory.Create(query.ModelName);
            
            try
            {
                var persistence = new List<Task>();

                // A sample whose time is exactly TimeOfForecast counts as observed. With
                // TimeOfForecast 12:00 and samples at 11:00, 12:00 and 13:00, the first two are
                // observed and 13:00 is forecast.
                var observedTimeSeriesDataSamplesCollection = this.GetObservedTimeSeriesDataSamples( query.ScalarTimeSeriesTimeValues, query.TimeOfForecast ).ToArray();
                if (observedTimeSeriesDataSamplesCollection.Length > 0)
                    persistence.Add( this.SaveObservedTimeSeriesDataSamplesAsync( observedTimeSeriesDataSamplesCollection, dispatcher, query.ModelName, cancellationToken ) );

                var forecastTimeSeriesDataSamplesCollection = this.GetForecastTimeSeriesDataSamples( query.ScalarTimeSeriesTimeValues, query.TimeOfForecast ).ToArray();
                if (forecastTimeSeriesDataSamplesCollection.Length > 0)
                    persistence.Add( this.SaveForecastTimeSeriesDataSamplesAsync( forecastTimeSeriesDataSamplesCollection, dispatcher, query.ModelName, cancellationToken ) );


                // The key-value series go through the same split as the scalar series, giving up
                // to four independent save tasks in all.
                var observedTableFieldTimeSeriesDataSamplesCollection = this.GetObservedTimeSeriesDataSamples( query.KeyValueTimeSeriesTimeValues, query.TimeOfForecast ).ToArray();
                if (observedTableFieldTimeSeriesDataSamplesCollection.Length > 0)
                    persistence.Add( this.SaveObservedTimeSeriesDataSamplesAsync( observedTableFieldTimeSeriesDataSamplesCollection, dispatcher, query.ModelName, cancellationToken ) );

                var forecastTableFieldTimeSeriesDataSamplesCollection = this.GetForecastTimeSeriesDataSamples( query.KeyValueTimeSeriesTimeValues, query.TimeOfForecast ).ToArray();
                if (forecastTableFieldTimeSeriesDataSamplesCollection.Length > 0)
                    persistence.Add( this.SaveForecastTimeSeriesDataSamplesAsync( forecastTableFieldTimeSeriesDataSamplesCollection, dispatcher, query.ModelName, cancellationToken ) );

                // Every task is started before this point, so the saves run concurrently. If any
                // save fails or is cancelled, the exception surfaces here.
                await Task.WhenAll( persistence ).ConfigureAwait( false );
            }
            finally
            {
                // The finally block disposes the dispatcher whether the saves succeeded or threw.
                dispatcher?.Dispose();
            }
        }


        /// <summary>
        /// Keeps only the series that have at least one time after timeOfForecast. It wraps just
        /// those later samples in a forecast stamped with timeOfForecast, so series that hold only
        /// past values drop out entirely.
        /// </summary>
        internal IEnumerable<TimeSeriesForecastDataSamples<TValue>> GetForecastTimeSeriesDataSamples<TValue>(
            IList<TimeSeriesTimeValues<TValue>> timeValues, DateTime timeOfForecast)
        {
            /* Whereby the times are older than timeOfForecast, then => no forecast data
             * if there are no forecast data, at least, the ts instance should be removed from the sample collection
            */
            return timeValues
                .Where( ts => ts.TimeValues.Any( ds => ds.Time > timeOfForecast ) )
                .Select( ts => new TimeSeriesForecastDataSamples<TValue> (ts.TimeSeries,
                        new ForecastDataSamples<TValue> ( new Forecast( timeOfForecast ),
                            ts.TimeValues.Where( ds => ds.Time > timeOfForecast )
                                .Select( tv => tv.ToDataSample() ).ToList() )) )
                .ToList();

        }

        /// <summary>
        /// Mirrors the forecast split with an inclusive bound: samples at or before currentTime are
        /// kept, and series with none are dropped. The outer result is lazy, so callers enumerate
        /// it with ToArray.
        /// </summary>
        internal IEnumerable<TimeSeriesDataSamples<TValue>> GetObservedTimeSeriesDataSamples<TValue>(
            IList<TimeSeriesTimeValues<TValue>> timeValues, DateTime currentTime)
        {
            return timeValues
                .Where( ts => ts.TimeValues.Any( ds => ds.Time <= currentTime ) )
                .Select( ts => new TimeSeriesDataSamples<TValue> (ts.TimeSeries,
                    ts.TimeValues.Where( tv => tv.Time <= currentTime )
                        .Select( tv => tv.ToDataSample() ).ToList() ) );
        }


        internal async Task SaveObservedTimeSeriesDataSamplesAsync<TValue>(IEnumerable<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, IComputeDispatcher dispatcher, string modelName, CancellationToken cancellationToken = default)
        {
            // The input is materialised once, so the null checks, the count, the save and the
            // range calculation all see the same items.
            var timeSeriesDataSamplesArray = timeSeriesDataSamples?.ToArray();

            _ = timeSeriesDataSamplesArray.IsNotNull();
            _ = timeSeriesDataSamplesArray.AllItemsAreNotNull();

            // An empty input returns before any save, log or dispatcher call. This also keeps Min
            // and Max from running on an empty sequence.
            if ( timeSeriesDataSamplesArray.Length == 0 )
                return;

            var watch = Stopwatch.StartNew();

            await this.timeSeriesManager
                .SaveDataSamplesAsync(timeSeriesDataSamplesArray.ToReadOnlyCollection(), cancellationToken )
                .ConfigureAwait( false );

            watch.Stop();

            TraceSource.TraceInformation($"Hydraulic model run '{modelName}' - SaveObservedTimeSeriesDataSamples (count : {timeSeriesDataSamplesArray.Length}) elapsed time : {watch.Elapsed:hh\\:mm\\:ss\\.fff}");
            
            // The range spans the earliest to the latest sample across all the saved series. For
            // example, series holding 08:00–10:00 and 09:00–11:00 give 08:00 to 11:00.
            dispatcher.AppendObservedCompute(
                from : timeSeriesDataSamplesArray.SelectMany( ts => ts.DataSamples ).Min( ds => ds.Time ),
                to : timeSeriesDataSamplesArray.SelectMany( ts => ts.DataSamples ).Max( ds => ds.Time ),
                timeSeriesDataSamplesArray.Select( ts => ts.TimeSeries ) );
            
            // Cancellation is checked only after the dispatcher has been told about the range. A
            // run cancelled during the save still registers what was written.
            cancellationToken.ThrowIfCancellationRequested();
        }


        internal async Task SaveForecastTimeSeriesDataSamplesAsync<TValue>(IEnumerable<TimeSeriesForecastDataSamples<TValue>> forecastTimeSeriesDataSamples, IComputeDispatcher dispatcher, string modelName, CancellationToken cancellationToken = default)
        {
            var forecastTimeSeriesDataSamplesArray = forecastTimeSeriesDataSamples?.ToArray();

            _ = forecastTimeSeriesDataSamplesArray.IsNotNull();
            _ = forecastTimeSeriesDataSamplesArray.AllItemsAreNotNull();

            if ( forecastTimeSeriesDataSamplesArray.Length == 0 )
                return;

            var watch = Stopwatch.StartNew();

            await this.forecastTimeSeriesManager
                .SaveDataSamplesAsync(forecastTimeSeriesDataSamplesArray.ToReadOnlyCollection(), cancellationToken )
                .ConfigureAwait(false);

            watch.Stop();

            TraceSource.TraceInformation($"Hydraulic model run '{modelName}' - SaveForecastTimeSeriesDataSamples (count : {forecastTimeSeriesDataSamplesArray.Length}) elapsed time : {watch.Elapsed:hh\\:mm\\:ss\\.fff}");
            
            // Collects the distinct forecast times. Samples built by
            // GetForecastTimeSeriesDataSamples share one time, which gives a single entry.
            var forecastTimes = forecastTimeSeriesDataSamplesArray.GroupBy( f => f.Forecast.Forecast.Time ).Select( g => g.Key ).ToHashSet();
			
			// In each iteration, the from and to bounds and the series list are taken from the
			// whole array, not just from the series belonging to that forecast time.
			foreach ( var forecastTime in forecastTimes )
            dispatcher.AppendForecastCompute(
                    from : forecastTimeSeriesDataSamplesArray.SelectMany( ts => ts.Forecast.DataSamples ).Min( ds => ds.Time ),
                    to : forecastTimeSeriesDataSamplesArray.SelectMany( ts => ts.Forecast.DataSamples ).Max( ds => ds.Time ),
                    forecastTime,
                    forecastTimeSeriesDataSamplesArray.Select( ts => ts.TimeSeries ) );
            
            
            // Cancellation is checked only after every forecast compute has been appended.
            cancellationToken.ThrowIfCancellationRequested();
        }

    }
}
