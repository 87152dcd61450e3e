// Stand-in for the platform's configuration store: reads a configuration file (JSON) into entities.
namespace HydraulicHost;

using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.SpecializedRepositories;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads <c>{"Entities": [...], "EquipmentConstraints": [...]}</c>. An entity has <c>$type</c> (a registered
/// short type name), <c>Id</c>, <c>Name</c>, <c>ParentId</c>, its persisted members by their data member name
/// (references as entity ids), <c>Samples</c> for a time series and <c>Attached</c> (tag: entity id).
/// </summary>
public sealed class ConfigurationLoader
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static readonly string[] EntityKeys = { "$type", "Id", "Name", "ParentId", "Samples", "Attached" };
    private readonly IReadOnlyDictionary<string, Type> types;
    private readonly List<(InfluxEntity Entity, string Tag, Guid Id)> attachments = new();

    public ConfigurationLoader(IReadOnlyDictionary<string, Type> types)
    {
        this.types = types;
    }

    public List<EntityBase> Entities { get; } = new();

    public List<(EquipmentConstraint Constraint, Guid EntityId)> EquipmentConstraints { get; } = new();

    public void Load(string path)
    {
        var root = JObject.Parse(File.ReadAllText(path));
        foreach (JObject json in root["Entities"] ?? new JArray())
        {
            Entities.Add(ReadEntity(json));
        }

        foreach (JObject json in root["EquipmentConstraints"] ?? new JArray())
        {
            var constraint = json.ToObject<EquipmentConstraint>();
            EquipmentConstraints.Add((constraint, (Guid)json["EntityId"]));
        }
    }

    /// <summary>Sets the attached entities and the constraints' entities, once every entity is known.</summary>
    public void ResolveLinks(Func<Guid, EntityBase> find)
    {
        foreach (var (entity, tag, id) in attachments)
        {
            entity.AttachedEntities[tag] = find(id) ?? throw new InvalidDataException($"Unknown entity {id} attached to '{entity.Name}'.");
        }

        foreach (var (constraint, id) in EquipmentConstraints)
        {
            constraint.Entity = find(id) as InfluxEntity ?? throw new InvalidDataException($"Unknown entity {id} of equipment constraint '{constraint.Name}'.");
        }
    }

    private EntityBase ReadEntity(JObject json)
    {
        var entity = (EntityBase)Create(ResolveType((string)json["$type"], typeof(EntityBase)));
        entity.Id = (Guid?)json["Id"] ?? Guid.NewGuid();
        entity.Name = (string)json["Name"];
        entity.ParentId = (Guid?)json["ParentId"];
        Populate(entity, json, EntityKeys);
        if (json["Samples"] is JToken samples)
        {
            TimeSeriesSampleFile.AddSamples((TimeSeriesBase)entity, samples);
        }

        foreach (var attached in (json["Attached"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
        {
            attachments.Add(((InfluxEntity)entity, attached.Name, (Guid)attached.Value));
        }

        return entity;
    }

    private void Populate(object target, JObject json, IEnumerable<string> skipped)
    {
        var members = PersistedMembers(target.GetType());
        foreach (var property in json.Properties().Where(p => !skipped.Contains(p.Name)))
        {
            if (!members.TryGetValue(property.Name, out var member))
            {
                throw new InvalidDataException($"{target.GetType().Name} has no persisted member '{property.Name}'.");
            }

            var type = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
            var current = member is PropertyInfo pi ? pi.GetValue(target) : ((FieldInfo)member).GetValue(target);
            var value = Convert(property.Value, type, current);
            if (member is PropertyInfo prop)
            {
                var setter = prop.GetSetMethod(true);
                if (setter != null)
                {
                    setter.Invoke(target, new[] { value });
                }
                else if (!ReferenceEquals(value, current))
                {
                    BackingField(prop).SetValue(target, value);
                }
            }
            else
            {
                ((FieldInfo)member).SetValue(target, value);
            }
        }
    }

    /// <summary>Converts one JSON value; <paramref name="current"/> is the member's value, filled in place when it is a reference.</summary>
    private object Convert(JToken token, Type type, object current)
    {
        if (token.Type == JTokenType.Null)
        {
            return null;
        }

        if (typeof(IEntityReference).IsAssignableFrom(type))
        {
            var reference = (IEntityReference)(current ?? Create(type));
            reference.Id = (Guid)token;
            return reference;
        }

        if (typeof(IEntityCollection).IsAssignableFrom(type))
        {
            var collection = (IEntityCollection)(current ?? Create(type));
            foreach (var id in token)
            {
                collection.Ids.Add((Guid)id);
            }

            return collection;
        }

        if (type == typeof(string) && token is JContainer)
        {
            return token.ToString(Newtonsoft.Json.Formatting.None);
        }

        if (token is JArray array && type != typeof(string) && ElementType(type) is Type elementType)
        {
            var items = array.Select(item => Convert(item, elementType, null)).ToList();
            if (type.IsArray)
            {
                var result = Array.CreateInstance(elementType, items.Count);
                for (var i = 0; i < items.Count; i++)
                {
                    result.SetValue(items[i], i);
                }

                return result;
            }

            var list = (IList)(current is IList existing && !existing.IsReadOnly ? existing : Create(ListType(type, elementType)));
            list.Clear();
            foreach (var item in items)
            {
                list.Add(item);
            }

            return list;
        }

        if (token is JObject json && (json["$type"] != null || PersistedMembers(type).Count > 0))
        {
            var concrete = ResolveType((string)json["$type"], type);
            var result = concrete == current?.GetType() ? current : Create(concrete);
            Populate(result, json, new[] { "$type" });
            return result;
        }

        return token.ToObject(type);
    }

    private Type ResolveType(string name, Type declared)
    {
        if (name == null)
        {
            return declared;
        }

        if (!types.TryGetValue(name, out var type) || !declared.IsAssignableFrom(type))
        {
            throw new InvalidDataException($"Unknown type '{name}' (expected a registered {declared.Name}).");
        }

        return type;
    }

    /// <summary>Persisted members of a type and its bases by data member name (or member name).</summary>
    private static Dictionary<string, MemberInfo> PersistedMembers(Type type)
    {
        var result = new Dictionary<string, MemberInfo>();
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (var member in t.GetMembers(Members | BindingFlags.DeclaredOnly).Where(m => m is PropertyInfo or FieldInfo))
            {
                if (member.GetCustomAttribute<ConfigurationPersistableAttribute>() == null)
                {
                    continue;
                }

                result.TryAdd(member.GetCustomAttribute<DataMemberAttribute>()?.Name ?? member.Name, member);
            }
        }

        return result;
    }

    private static Type ElementType(Type type)
    {
        if (type.IsArray)
        {
            return type.GetElementType();
        }

        return type.GetInterfaces().Append(type)
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            ?.GetGenericArguments()[0];
    }

    private static Type ListType(Type type, Type elementType) =>
        type.IsInterface || type.IsAbstract ? typeof(List<>).MakeGenericType(elementType) : type;

    private static FieldInfo BackingField(PropertyInfo property) =>
        property.DeclaringType.GetField($"<{property.Name}>k__BackingField", Members)
        ?? throw new InvalidDataException($"{property.DeclaringType.Name}.{property.Name} cannot be set.");

    private static object Create(Type type) =>
        Activator.CreateInstance(type, nonPublic: true) ?? throw new InvalidDataException($"Cannot create {type.Name}.");
}
