/*
 * Holds the state needed to turn equipment constraints into control rules. That state is a UTC
 * window with end not before start, an optional forecast time, and mapping and constraint lists
 * that callers fill after construction. An entity store and a network resolver support node
 * lookups. GetTargetNodeId gives the upstream or downstream node of a link for level constraints.
 * GetMatchingMapping pairs a constraint with the single mapping whose PlantEntityMnemonic equals
 * the constraint entity's mnemonic, tracing and returning null when either is missing.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.SpecializedRepositories;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Influx.Model.Hydraulic;

using FendaVia.Influx.SpecializedRepositories;

public class EquipmentConstraintControlRuleConversionContext : IEquipmentConstraintControlRuleConversionContext
{
    /// <summary>
    /// Static, so it is shared by every instance for warnings and information messages.
    /// </summary>
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
    private readonly IExecutionEntityStore entityStore;
    private readonly IHydraulicModelNetworkElementResolver networkElementResolver;

    public EquipmentConstraintControlRuleConversionContext(
        IExecutionEntityStore entityStore,
        IHydraulicModelNetworkElementResolver networkElementResolver,
        DateTime? forecastTime,
        DateTime startTime,
        DateTime endTime)
    {
        ValidationHelper.IsNotNull(entityStore);
        ValidationHelper.IsNotNull(networkElementResolver);
        ValidationHelper.IsUtcDateTime(startTime);
        ValidationHelper.IsUtcDateTime(endTime);
        ValidationHelper.IsGreaterOrEqualThan(endTime, startTime);
        this.networkElementResolver = networkElementResolver;
        // ForecastTime is not UTC-checked and may be null. All four time setters skip the
        // constructor's checks when assigned later.
        ForecastTime = forecastTime;
        StartTime = startTime;
        EndTime = endTime;
        // Both lists start empty, so GetMatchingMapping returns null until the mapping list is
        // populated.
        EquipmentConstraintHydraulicModelMapping = new List<IEquipmentConstraintHydraulicModelControlRuleMapping>();
        EquipmentConstraints = new List<EquipmentConstraint>();
        this.entityStore = entityStore;
    }

    public DateTime? ForecastTime { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public IList<IEquipmentConstraintHydraulicModelControlRuleMapping> EquipmentConstraintHydraulicModelMapping { get; set; }

    public IList<EquipmentConstraint> EquipmentConstraints { get; set; }

    /// <summary>
    /// Returns an empty string for constraint types other than UpstreamLevel or DownstreamLevel.
    /// </summary>
    public string GetTargetNodeId(ConstraintType constraintType, string linkId)
    {
        ValidationHelper.IsNotEmpty(linkId);
        switch (constraintType)
        {
            case ConstraintType.UpstreamLevel:
                // The store's current Entities are passed on each call, so changes to the store
                // are seen on the next lookup.
                return networkElementResolver.GetLinkUpstreamNodeId(linkId, entityStore.Entities);
            case ConstraintType.DownstreamLevel:
                return networkElementResolver.GetLinkDownstreamNodeId(linkId, entityStore.Entities);
            default:
                return string.Empty;
        }
    }

    public IEquipmentConstraintHydraulicModelControlRuleMapping? GetMatchingMapping(EquipmentConstraint equipmentConstraint)
    {
        ValidationHelper.IsNotNull(equipmentConstraint, nameof(equipmentConstraint));
        ValidationHelper.IsNotNull(equipmentConstraint.Entity, nameof(equipmentConstraint.Entity));
        // A missing mnemonic is traced as a warning, and an unmatched one only as information; in
        // both cases null is returned instead of an exception.
        if (string.IsNullOrEmpty(equipmentConstraint.Entity.Mnemonic))
        {
            TraceSource.TraceWarning($"Mnemonic is missing for entity '{equipmentConstraint.Entity.Name}' '{equipmentConstraint.Entity.Id}' referenced in equipment constraint {equipmentConstraint.Id}.");
            return null;
        }
        // The match uses string ==, which is ordinal and case-sensitive. SingleOrDefault throws
        // InvalidOperationException when two mappings share the mnemonic.
        var mapping = EquipmentConstraintHydraulicModelMapping.SingleOrDefault(e => e.PlantEntityMnemonic == equipmentConstraint.Entity.Mnemonic);
        if (mapping == null)
        {
            TraceSource.TraceInformation($"No control rule mapping were found for entity '{equipmentConstraint.Entity.Name}' '{equipmentConstraint.Entity.Id}' referenced in equipment constraint {equipmentConstraint.Id}.");
            return null;
        }
        return mapping;
    }
}
