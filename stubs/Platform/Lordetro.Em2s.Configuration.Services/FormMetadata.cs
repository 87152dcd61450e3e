// Stand-in for the platform's configurator form metadata API: builders declare, per entity type, groups and shown / hidden fields.
using System.Linq.Expressions;

namespace Lordetro.Em2s.Configuration.Services;

/// <summary>What happens to the fields of a type that no Show/Hide call names.</summary>
public enum AllFieldsBehavior
{
    Show = 0,
}

/// <summary>Implemented by a module to declare its configurator forms.</summary>
public interface IFormMetadataBuilder
{
    void Configure(IFormMetadataService metadataService);
}

public interface IFormMetadataService
{
    IFormTypeMetadataBuilder<T> ForType<T>();

    IFormTypeMetadataBuilder<T> ForType<T>(AllFieldsBehavior allFieldsBehavior);
}

/// <summary>Fluent declaration of one type's form.</summary>
public interface IFormTypeMetadataBuilder<T>
{
    IFormTypeMetadataBuilder<T> Show(Expression<Func<T, object>> property);

    IFormTypeMetadataBuilder<T> Hide(Expression<Func<T, object>> property);

    IFormTypeMetadataBuilder<T> BeginGroup(string title, bool expanded = true);

    IFormTypeMetadataBuilder<T> EndGroup();

    IFormTypeMetadataBuilder<T> UseTableModeInArray(bool a, bool b);
}
