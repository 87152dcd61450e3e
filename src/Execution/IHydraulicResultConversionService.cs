/*
 * Converts raw per-element hydraulic results into time series values. Equipment and model scalar
 * sources produce double values. The link and id-based methods fill key-value table series and
 * produce TableField values, so a single series can hold one column per link or id. The generic
 * link and id methods take the HydraulicModelResultType to select. The volume and level percentage
 * methods need no result type, because they fix what they derive.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicResultConversionService
    {
        TimeSeriesTimeValues<double> GetEquipmentTimeSeriesTimeValues(ModelEquipment equipment, HydraulicModelElementResults results);

        TimeSeriesTimeValues<double> GetLinksVolumeTimeSeriesTimeValues(Link[] links, ScalarTimeSeries timeSeries, IEnumerable<HydraulicModelElementResults> results);

        TimeSeriesTimeValues<TableField> GetLinksLevelPercentageTimeSeriesTimeValues(Link[] links, KeyValueTableTimeSeries timeSeries, IEnumerable<HydraulicModelElementResults> results);

        /// <summary>
        /// Takes any link sequence, where the sibling link methods take arrays.
        /// </summary>
        TimeSeriesTimeValues<TableField> GetLinksVolumePercentageTimeSeriesTimeValues(IEnumerable<Link> links, KeyValueTableTimeSeries timeSeries, IEnumerable<HydraulicModelElementResults> results);

        TimeSeriesTimeValues<TableField> GetLinksTimeSeriesTimeValues(Link[] links, KeyValueTableTimeSeries timeSeries, IEnumerable<HydraulicModelElementResults> results, HydraulicModelResultType resultType);

        /// <summary>
        /// Selects elements by a set of ids rather than by Link objects.
        /// </summary>
        TimeSeriesTimeValues<TableField> GetTimeSeriesTimeValues(HashSet<string> ids, KeyValueTableTimeSeries timeSeries, IEnumerable<HydraulicModelElementResults> results, HydraulicModelResultType resultType);

        TimeSeriesTimeValues<double> GetModelScalarDataSourceTimeValues(HydraulicModelScalarDataSource source, NetworkElement element, IEnumerable<HydraulicModelElementResults> results);
    }
}
