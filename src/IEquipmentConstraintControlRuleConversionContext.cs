/*
 * Carries the time window, mappings and constraints for converting equipment constraints into
 * control rules. ForecastTime is nullable while StartTime and EndTime are required. The two lookup
 * methods resolve a target node for a link and the mapping that matches a constraint.
 */
using System;
using System.Collections.Generic;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Model.Hydraulic
{
    using FendaVia.Influx.SpecializedRepositories;

    public interface IEquipmentConstraintControlRuleConversionContext
    {
        DateTime? ForecastTime { get; set; }

        DateTime StartTime { get; set; }

        DateTime EndTime { get; set; }

        IList<IEquipmentConstraintHydraulicModelControlRuleMapping> EquipmentConstraintHydraulicModelMapping { get; set; }

        IList<EquipmentConstraint> EquipmentConstraints { get; set; }

        /// <summary>
        /// Resolves the node a constraint of the given type targets on a link.
        /// </summary>
        string GetTargetNodeId(ConstraintType constraintType, string linkId);

        IEquipmentConstraintHydraulicModelControlRuleMapping GetMatchingMapping(EquipmentConstraint equipmentConstraint);
    }
}
