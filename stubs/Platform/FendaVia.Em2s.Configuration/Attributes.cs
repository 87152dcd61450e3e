// Stand-in for the platform's configuration attributes: which members are persisted and how the configurator checks them.
namespace FendaVia.Em2s.Configuration;

/// <summary>Marks a field or property stored in the configuration (the loader reads exactly these members).</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class ConfigurationPersistableAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class PositiveTimeSpanAttribute : Attribute
{
    /// <summary>True when zero passes; a negative value never does.</summary>
    public bool AllowZero { get; set; }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class PositiveValueAttribute : Attribute
{
    /// <summary>Zero passes: a member's unset default is zero (ModelBranch warns of it instead).</summary>
    public PositiveValueAttribute()
        : this(true)
    {
    }

    public PositiveValueAttribute(bool allowZero)
    {
        AllowZero = allowZero;
    }

    /// <summary>True when zero passes; a negative value never does.</summary>
    public bool AllowZero { get; }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class RequiredEntityReferenceAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class ShowTimeSeriesInHierarchyAttribute : Attribute
{
}
