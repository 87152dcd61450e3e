/*
 * Exports the configuration of time series fed by hydraulic model scalar data sources as one
 * table. Export keeps only TimeSeriesBase entities whose Source is a
 * HydraulicModelScalarDataSource and hands them to a shared export behavior. That behavior is
 * built once per instance with six columns: name, id and parent name, then model name, result type
 * and model id. The result is wrapped, with a localized file name, into a single
 * ConfigurationExport.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration.Export;
using FendaVia.Influx.Configuration.Export.Definitions;

namespace FendaVia.Influx.Model.Hydraulic.Configuration.Export
{
    internal class HydraulicModelScalarDataSourceTimeSeriesConfigurationEntityExportDefinition
        : IConfigurationEntityExportDefinition
    {
        /// <summary>
        /// Resolved from the current culture on each read, so the file name follows the UI
        /// language.
        /// </summary>
        internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(HydraulicResourcesUI.ExportDefinitionLabelHydraulicModelScalarDataSource);

        internal static string HeaderModelName => "Model name";

        internal static string HeaderResultType => "Result type";

        internal static string HeaderModelId => "Model id";

        /// <summary>
        /// Always returns a list with exactly one export, even when no entity passes the filter.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities)
        {
            return new List<ConfigurationExport> { new ConfigurationExport(exportBehavior.Export(FilterEntities(entities)), FileName) };
        }

        private static string GetModelName(TimeSeriesBase ts)
        {
            // The empty-string branch covers sources of other types. A matching source whose Model
            // is null yields null, not an empty string.
            return !(ts.Source is HydraulicModelScalarDataSource modelSource) ? string.Empty : modelSource.Model?.Name;
        }

        private static string GetResultType(TimeSeriesBase ts)
        {
            // Uses the enum member name as text, for example "Flow".
            return !(ts.Source is HydraulicModelScalarDataSource modelSource) ? string.Empty : modelSource.ResultType.ToString();
        }

        private static string GetModelId(TimeSeriesBase ts)
        {
            return !(ts.Source is HydraulicModelScalarDataSource modelSource) ? string.Empty : modelSource.ModelIdentifier;
        }

        private static IEnumerable<TimeSeriesBase> FilterEntities(IEnumerable<EntityBase> entities)
        {
            return entities.OfType<TimeSeriesBase>().Where(series => series.Source is HydraulicModelScalarDataSource);
        }

        /// <summary>
        /// The column getters run only on series that FilterEntities has already kept, so their
        /// empty-string fallbacks matter only for other callers.
        /// </summary>
        private readonly DefaultConfigurationEntityExportBehavior<TimeSeriesBase> exportBehavior =
            new DefaultConfigurationEntityExportBehavior<TimeSeriesBase>()
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderName, ts => ts.Name)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderParentName, ts => ts.Parent.Name)
                .RegisterExportDefinition(HeaderModelName, GetModelName)
                .RegisterExportDefinition(HeaderResultType, GetResultType)
                .RegisterExportDefinition(HeaderModelId, GetModelId);
    }
}
