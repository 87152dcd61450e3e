// Stand-in for the platform's configurator form metadata store: records what the form builders declare, in call order.
using System.Linq.Expressions;

namespace Lordetro.Em2s.Configuration.Services;

/// <summary>A field named by a Show or Hide call ("A.B" for a nested member).</summary>
public sealed record FormField(string Name, bool Shown);

/// <summary>Fields declared together; <see cref="Title"/> is null for fields declared outside any group.</summary>
public sealed class FormGroup
{
    public FormGroup(string title, bool expanded)
    {
        Title = title;
        Expanded = expanded;
    }

    public string Title { get; }

    public bool Expanded { get; }

    public List<FormField> Fields { get; } = new();
}

/// <summary>Everything declared for one type.</summary>
public sealed class FormTypeMetadata
{
    public FormTypeMetadata(Type type)
    {
        Type = type;
    }

    public Type Type { get; }

    public AllFieldsBehavior? AllFieldsBehavior { get; internal set; }

    public (bool A, bool B)? TableModeInArray { get; internal set; }

    public List<FormGroup> Groups { get; } = new();
}

/// <summary>Records the form declarations per type, types in order of first declaration.</summary>
public class FormMetadataService : IFormMetadataService
{
    private readonly List<FormTypeMetadata> types = new();

    public IReadOnlyList<FormTypeMetadata> Types => types;

    public IFormTypeMetadataBuilder<T> ForType<T>() => new Builder<T>(GetOrAdd(typeof(T)));

    public IFormTypeMetadataBuilder<T> ForType<T>(AllFieldsBehavior allFieldsBehavior)
    {
        var metadata = GetOrAdd(typeof(T));
        metadata.AllFieldsBehavior = allFieldsBehavior;
        return new Builder<T>(metadata);
    }

    private FormTypeMetadata GetOrAdd(Type type)
    {
        var metadata = types.Find(t => t.Type == type);
        if (metadata == null)
        {
            metadata = new FormTypeMetadata(type);
            types.Add(metadata);
        }

        return metadata;
    }

    /// <summary>Member path of a property lambda: <c>x => x.A.B</c> gives "A.B"; a boxing Convert is unwrapped.</summary>
    internal static string GetFieldName(LambdaExpression property)
    {
        var body = property.Body;
        while (body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked or ExpressionType.TypeAs } unary)
        {
            body = unary.Operand;
        }

        var names = new List<string>();
        while (body is MemberExpression member)
        {
            names.Insert(0, member.Member.Name);
            body = member.Expression;
        }

        return string.Join(".", names);
    }

    private sealed class Builder<T> : IFormTypeMetadataBuilder<T>
    {
        private readonly FormTypeMetadata metadata;
        private FormGroup current;

        public Builder(FormTypeMetadata metadata)
        {
            this.metadata = metadata;
        }

        public IFormTypeMetadataBuilder<T> Show(Expression<Func<T, object>> property) => Add(property, true);

        public IFormTypeMetadataBuilder<T> Hide(Expression<Func<T, object>> property) => Add(property, false);

        public IFormTypeMetadataBuilder<T> BeginGroup(string title, bool expanded = true)
        {
            current = new FormGroup(title, expanded);
            metadata.Groups.Add(current);
            return this;
        }

        public IFormTypeMetadataBuilder<T> EndGroup()
        {
            current = null;
            return this;
        }

        public IFormTypeMetadataBuilder<T> UseTableModeInArray(bool a, bool b)
        {
            metadata.TableModeInArray = (a, b);
            return this;
        }

        private IFormTypeMetadataBuilder<T> Add(Expression<Func<T, object>> property, bool shown)
        {
            var group = current;
            if (group == null)
            {
                // Fields outside a group join the untitled group that ends the list, or start a new one.
                group = metadata.Groups.Count > 0 && metadata.Groups[^1].Title == null ? metadata.Groups[^1] : null;
                if (group == null)
                {
                    group = new FormGroup(null, true);
                    metadata.Groups.Add(group);
                }
            }

            group.Fields.Add(new FormField(GetFieldName(property), shown));
            return this;
        }
    }
}
