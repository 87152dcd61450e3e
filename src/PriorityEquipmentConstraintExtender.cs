/*
 * Sets an equipment constraint's priority from a custom field whose value is a JSON object. The
 * base class receives the priority custom field id. Extend reads the object's "id" entry and maps
 * it through a fixed table to a priority. An empty value, an unknown id or unparsable input leaves
 * the constraint's priority unchanged. Parse failures are logged as warnings rather than thrown.
 */
using Microsoft.Extensions.Logging;

using FendaVia.Influx.EquipmentConstraint;


namespace FendaVia.Influx.Model.Hydraulic
{
  using System.Collections.Generic;
  using System.Text.Json;

  using FendaVia.Influx.SpecializedRepositories;


  internal class PriorityEquipmentConstraintExtender : EquipmentConstraintExtender
  {
    /// <summary>
    /// Maps each known worksite priority id to the constraint priority it stands for; ids not
    /// listed here yield no priority.
    /// </summary>
    private readonly Dictionary<string, EquipmentConstraintPriority> mappingPriorities = new()
    {
      { WorksiteConfigurationConstants.PriorityIds.None, EquipmentConstraintPriority.None },
      { WorksiteConfigurationConstants.PriorityIds.Skip, EquipmentConstraintPriority.OnHasBeenMemorizedVolume },
      { WorksiteConfigurationConstants.PriorityIds.OverrideObservedAndForecast, EquipmentConstraintPriority.OnRemainingFillDuration },
      { WorksiteConfigurationConstants.PriorityIds.OverrideForecast, EquipmentConstraintPriority.OnRemainingDelayDuration }
    };

    private readonly ILogger logger;

    public PriorityEquipmentConstraintExtender(ILogger<PriorityEquipmentConstraintExtender> logger): base(WorksiteConfigurationConstants.PriorityCustomFieldId) {
      this.logger = logger;
    }

    public override void Extend(string fieldValue, EquipmentConstraint constraint)
    {
      EquipmentConstraintPriority? priority = GetEquipmentConstraintPriority(fieldValue);
      // Only overwrites the priority when a mapping was found, so the existing value survives
      // otherwise.
      if (priority.HasValue) {
        constraint.Priority = priority.Value;
      }
    }

    private EquipmentConstraintPriority? GetEquipmentConstraintPriority(string fieldValue)
    {
      if (string.IsNullOrEmpty(fieldValue)) {
        return null;
      }

      try {
        // The id entry comes back as an object, so it is compared through ToString; a null id is
        // looked up as an empty string.
        Dictionary<string, object?> objects = JsonSerializer.Deserialize<Dictionary<string, object?>>(fieldValue);
        if (objects.TryGetValue("id", out object? idObject) &&
              this.mappingPriorities.TryGetValue(idObject?.ToString() ?? string.Empty, out EquipmentConstraintPriority priority)) {
          return priority;
        }
      } catch {
        this.logger.LogWarning("{Value} cannot be parsed", fieldValue);
      }

      return null;
    }
  }
}
