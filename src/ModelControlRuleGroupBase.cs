using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Base class to aggregate control rules.
/// </summary>
[DataContract(Name = nameof(ModelControlRuleGroupBase), Namespace = "http://schemas.fendavia.example/influx/hydraulic/1.0.0")]
public abstract class ModelControlRuleGroupBase : EntityBase
{
    /// <summary>
    /// Abstract base only; concrete groups derive from it.
    /// </summary>
    protected ModelControlRuleGroupBase()
    {
    }
}
