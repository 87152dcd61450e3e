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
    public bool AllowZero { get; set; }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class PositiveValueAttribute : Attribute
{
    public PositiveValueAttribute()
    {
    }

    public PositiveValueAttribute(bool allowZero)
    {
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class RequiredEntityReferenceAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class ShowTimeSeriesInHierarchyAttribute : Attribute
{
}
