/*
 * Hydraulic model element for a level boundary whose only data is the conditional time series.
 * During model-structure inspection it passes the node identifiers of those series to the
 * validation context.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "LevelBoundaryConfiguration")]
    public class LevelBoundaryConfiguration : HydraulicModelElement
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TimeSeries")]
        public LevelBoundaryConditionalTimeSeries LevelBoundaryConditionalTimeSeries { get; set; }

        protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
        {
            base.OnInpectModelStructureForValidation(context);
            // If the wrapper or its list is null, the whole chain, including ToArray, is skipped
            // and null is passed. Otherwise the NodeId values of the series are collected into an
            // array.
            context.AddNodesIdentifiersToValidate(LevelBoundaryConditionalTimeSeries?.TimeSeriesCollection?.SelectNonNull(x => x.NodeId).ToArray());
        }
    }
}
