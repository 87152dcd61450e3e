using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Aggregator of control rules for hydraulic model.
/// </summary>
[DataContract(Name = nameof(ModelControlRuleGroup), Namespace = "http://schemas.fendavia.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelControlRuleGroup))]
public class ModelControlRuleGroup : ModelControlRuleGroupBase
{
}
