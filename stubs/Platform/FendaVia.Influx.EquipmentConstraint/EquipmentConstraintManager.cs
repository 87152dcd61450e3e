// Stand-in for the platform's equipment constraint service: the configuration's constraints, queried by period and completed by the registered extenders.
using Lordetro.Aquadvanced.Worksites.Application.Management;

namespace FendaVia.Influx.EquipmentConstraint
{
    // Inside this namespace the name EquipmentConstraint would mean the namespace itself: import the type here.
    using FendaVia.Influx.SpecializedRepositories;

    /// <summary>Period of an equipment constraint query.</summary>
    public class EquipmentConstraintQuery
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }

    public interface IEquipmentConstraintManager
    {
        IEnumerable<EquipmentConstraint> Get(EquipmentConstraintQuery query);

        void InjectConfiguration(WorksiteConfiguration configuration);
    }

    /// <summary>Holds the constraints the configuration loader puts in <see cref="Constraints"/>.</summary>
    public class EquipmentConstraintManager : IEquipmentConstraintManager
    {
        private readonly List<EquipmentConstraintExtender> extenders;

        public EquipmentConstraintManager(IEnumerable<EquipmentConstraintExtender> extenders)
        {
            this.extenders = extenders.ToList();
        }

        /// <summary>The configuration's constraints (filled by the loader).</summary>
        public List<EquipmentConstraint> Constraints { get; } = new();

        /// <summary>
        /// Copies of the constraints overlapping [StartDate, EndDate] of the query, each passed through every
        /// extender whose custom field it carries. Callers may change the copies freely.
        /// </summary>
        public IEnumerable<EquipmentConstraint> Get(EquipmentConstraintQuery query)
        {
            var result = new List<EquipmentConstraint>();
            foreach (var constraint in Constraints)
            {
                if (constraint.StartDate > query.EndDate || constraint.EndDate < query.StartDate)
                {
                    continue;
                }

                var copy = new EquipmentConstraint
                {
                    Id = constraint.Id,
                    Name = constraint.Name,
                    Entity = constraint.Entity,
                    ConstraintType = constraint.ConstraintType,
                    StartDate = constraint.StartDate,
                    EndDate = constraint.EndDate,
                    Value = constraint.Value,
                    Priority = constraint.Priority,
                    CustomFields = new Dictionary<string, string>(constraint.CustomFields),
                };
                foreach (var extender in extenders)
                {
                    if (copy.CustomFields.TryGetValue(extender.CustomFieldId, out var fieldValue))
                    {
                        extender.Extend(fieldValue, copy);
                    }
                }

                result.Add(copy);
            }

            return result;
        }

        /// <summary>The worksite settings the modules injected (their custom fields shape the worksite forms).</summary>
        public List<WorksiteConfiguration> Configurations { get; } = new();

        public void InjectConfiguration(WorksiteConfiguration configuration) => Configurations.Add(configuration);
    }
}
