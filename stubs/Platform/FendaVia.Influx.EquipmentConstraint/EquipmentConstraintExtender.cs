// Stand-in for the platform's equipment constraint extension point: a module completes constraints from a worksite custom field.
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Runtime;

namespace FendaVia.Influx.EquipmentConstraint
{
    // Inside this namespace the name EquipmentConstraint would mean the namespace itself: import the type here.
    using FendaVia.Influx.SpecializedRepositories;

    /// <summary>Applied to every constraint that carries a value for <see cref="CustomFieldId"/>.</summary>
    public abstract class EquipmentConstraintExtender
    {
        protected EquipmentConstraintExtender(string customFieldId)
        {
            CustomFieldId = customFieldId;
        }

        public string CustomFieldId { get; }

        public abstract void Extend(string fieldValue, EquipmentConstraint constraint);
    }

    public static class EquipmentConstraintRuntimeExtensions
    {
        /// <summary>Registers <typeparamref name="T"/> in the container as one of the extenders the manager applies.</summary>
        public static void RegisterEquipmentConstraintExtender<T>(this RuntimeInitializationContext context)
            where T : EquipmentConstraintExtender
        {
            context.Services.AddSingleton<EquipmentConstraintExtender, T>();
        }
    }
}
