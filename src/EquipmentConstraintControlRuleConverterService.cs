/*
 * Turns each equipment constraint of a conversion context into hydraulic control rules for a model
 * run. ConvertEquipmentConstraintToControlRule looks up the constraint's mapping. A single-element
 * mapping yields one rule through CreateSingleElementMappingControlRule. A pump group mapping fans
 * out through CreatePumpGroupControlRules, which splits a state or flow constraint across the
 * group's pumps and builds each rule with ConvertPumpGroupElementRule. Every rule gets the
 * constraint's period clipped to the context's start and end times, the shared
 * equipment-constraint priority and the constraint's patrimonial entity.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.SpecializedRepositories;
using System;
using System.Collections.Generic;
namespace FendaVia.Influx.Model.Hydraulic
{
    using FendaVia.Influx.SpecializedRepositories;

    public class EquipmentConstraintControlRuleConverterService : IEquipmentConstraintControlRuleConverterService
    {
        /// <summary>
        /// Value written into pump state rules for PumpState constraints, whether single element or
        /// pump group, whatever the constraint's own Value holds.
        /// </summary>
        private const double PumpStoppedValue = 0;
        public IEnumerable<ControlRuleBase> ConvertEquipmentConstraintToControlRule(IEquipmentConstraintControlRuleConversionContext context)
        {
            ValidationHelper.IsNotNull(context, null);
            var controlRuleList = new List<ControlRuleBase>();
            // Rules are appended in constraint order, and for a pump group in element order; the
            // first unsupported constraint throws, and the rules built so far are lost with the
            // local list.
            foreach (var equipmentConstraint in context.EquipmentConstraints)
            {
                var equipmentConstraintHydraulicModelEntityMapping = context.GetMatchingMapping(equipmentConstraint);
                // The single-element test comes first, so a mapping implementing both types is
                // handled as a single element. A null mapping matches no branch, and its
                // constraint produces no rule and no error.
                if (equipmentConstraintHydraulicModelEntityMapping is IEquipmentConstraintHydraulicSingleElementMapping singleElementMapping)
                {
                    if (string.IsNullOrEmpty(singleElementMapping.ModelEntityIdentifier))
                        throw new NotSupportedException(
                            $"Model entity identifier is not defined '{equipmentConstraintHydraulicModelEntityMapping}' for constraint {equipmentConstraint.Name}");
                    controlRuleList.Add(CreateSingleElementMappingControlRule(singleElementMapping.ModelEntityIdentifier, context,
                        equipmentConstraint));
                }
                else if (equipmentConstraintHydraulicModelEntityMapping is EquipmentConstraintPumpGroupControlRuleMapping pumpGroup)
                {
                    // AddRange enumerates the lazily built pump group rules at once, so their
                    // identifier and type checks throw here rather than later.
                    controlRuleList.AddRange(
                        CreatePumpGroupControlRules(pumpGroup.EquipmentConstraintPumpGroupElements, context, equipmentConstraint));
                }
                else if (equipmentConstraintHydraulicModelEntityMapping != null)
                {
                    throw new NotSupportedException(
                        $"Equipment constraint mapping type not supported '{equipmentConstraintHydraulicModelEntityMapping}' for constraint {equipmentConstraint.Name}");
                }
            }

            return controlRuleList;
        }

        internal ControlRuleBase ConvertPumpGroupElementRule(IEquipmentConstraintControlRuleConversionContext context, EquipmentConstraint equipmentConstraint, string linkId, double value)
        {
            // Only PumpState and PumpFlow are handled, and the value is passed through unchanged,
            // so the caller decides whether it is a stop value or a share of the group flow.
            var timeInterval = GetControlRuleTimeInterval(equipmentConstraint, context.StartTime, context.EndTime);
            switch (equipmentConstraint.ConstraintType)
            {
                case ConstraintType.PumpState:
                    return new PumpStateControlRule(linkId, timeInterval, Consts.EquipmentConstraintControlRulePriority, value).WithPatrimonialEntity(equipmentConstraint.Entity);
                case ConstraintType.PumpFlow:
                    return new FlowControlRule(linkId, timeInterval, Consts.EquipmentConstraintControlRulePriority, value).WithPatrimonialEntity(equipmentConstraint.Entity);
                default:
                    throw new NotSupportedException($"Equipment constraint control rule type not supported '{equipmentConstraint.ConstraintType}'");
            }
        }

        /// <summary>
        /// Clips the constraint's period to the run window: start is the later of the two starts,
        /// end the earlier of the two ends. For example, a constraint from 08:00 to 12:00 in a run
        /// from 10:00 to 18:00 gives 10:00 to 12:00.
        /// </summary>
        private static InfluxPeriodInterval GetControlRuleTimeInterval(EquipmentConstraint equipmentConstraint, DateTime runStartTime, DateTime runEndTime)
        {
            var controlRuleStart = equipmentConstraint.StartDate >= runStartTime ? equipmentConstraint.StartDate : runStartTime;
            var controlRuleEnd = equipmentConstraint.EndDate >= runEndTime ? runEndTime : equipmentConstraint.EndDate;
            return new InfluxPeriodInterval(controlRuleStart, controlRuleEnd);
        }

        internal static ControlRuleBase CreateSingleElementMappingControlRule(string modelEntityIdentifier,
            IEquipmentConstraintControlRuleConversionContext context, EquipmentConstraint equipmentConstraint)
        {
            var timeInterval = GetControlRuleTimeInterval(equipmentConstraint, context.StartTime, context.EndTime);
            // A missing constraint value becomes 0 for the flow, gate position and water level
            // rules; the open and closed gate states use their own fallback instead.
            double effectiveValue = equipmentConstraint.Value ?? 0;
            switch (equipmentConstraint.ConstraintType)
            {
                case ConstraintType.PumpState:
                    return new PumpStateControlRule(modelEntityIdentifier, timeInterval, Consts.EquipmentConstraintControlRulePriority, PumpStoppedValue)
                        .WithPatrimonialEntity(equipmentConstraint.Entity);
                // On a single element, plain Flow and PumpFlow both become one flow rule carrying
                // the full constraint value, with no splitting by pump capacity.
                case ConstraintType.Flow:
                case ConstraintType.PumpFlow:
                    return new FlowControlRule(modelEntityIdentifier, timeInterval, Consts.EquipmentConstraintControlRulePriority, effectiveValue)
                        .WithPatrimonialEntity(equipmentConstraint.Entity);
                case ConstraintType.GateClosed:
                case ConstraintType.GateOpened:
                    // Open and closed states need the gate's own position limits, so the
                    // patrimonial entity must be a RectangularGate.
                    if (!(equipmentConstraint.Entity is RectangularGate rectangularGate))
                    {
                        throw new InvalidOperationException(
                            $"Patrimonial entity '{equipmentConstraint.Entity.Name} ({equipmentConstraint.Entity.Id})' is not a gate.");
                    }

                    var gateLevelPosition = ConvertGateStateToAbsolutePosition(rectangularGate, equipmentConstraint);
                    return new GatePositionControlRule(modelEntityIdentifier, timeInterval, Consts.EquipmentConstraintControlRulePriority, gateLevelPosition)
                        .WithPatrimonialEntity(equipmentConstraint.Entity);
                case ConstraintType.GatePosition:
                    return new GatePositionControlRule(modelEntityIdentifier, timeInterval, Consts.EquipmentConstraintControlRulePriority, effectiveValue)
                        .WithPatrimonialEntity(equipmentConstraint.Entity);
                // Both level types build a water level rule; the context picks the controlled node
                // from the constraint type and the element identifier.
                case ConstraintType.UpstreamLevel:
                case ConstraintType.DownstreamLevel:
                    return new WaterLevelControlRule(modelEntityIdentifier, timeInterval, Consts.EquipmentConstraintControlRulePriority, effectiveValue,
                            context.GetTargetNodeId(equipmentConstraint.ConstraintType, modelEntityIdentifier))
                        .WithPatrimonialEntity(equipmentConstraint.Entity);
                default:
                    throw new NotSupportedException($"Equipment constraint control rule type not supported '{equipmentConstraint.ConstraintType}'");
            }
        }

        /// <summary>
        /// An explicit constraint value wins and is used as the absolute position. Otherwise
        /// GateClosed maps to the gate's zero-percent open position and GateOpened to its
        /// hundred-percent open position. Any other type throws.
        /// </summary>
        internal static double ConvertGateStateToAbsolutePosition(RectangularGate gate, EquipmentConstraint equipmentConstraint)
        {
            if (equipmentConstraint.Value != null)
                return equipmentConstraint.Value.Value;

            switch (equipmentConstraint.ConstraintType)
            {
                case ConstraintType.GateClosed:
                    return gate.ZeroPercentOpenPosition;
                case ConstraintType.GateOpened:
                    return gate.HundredPercentOpenPosition;
                default:
                    throw new NotSupportedException(
                        $"Not supported constraint type '{equipmentConstraint.ConstraintType:G}' for constraint {equipmentConstraint.Name}");
            }
        }

        /// <summary>
        /// Yields one rule per group element and checks each element's model identifier just before
        /// building its rule. Any type other than PumpState or PumpFlow throws as soon as
        /// enumeration starts.
        /// </summary>
        private IEnumerable<ControlRuleBase> CreatePumpGroupControlRules(
            IEnumerable<EquipmentConstraintPumpGroupElement> equipmentConstraintPumpGroupElements,
            IEquipmentConstraintControlRuleConversionContext context, EquipmentConstraint equipmentConstraint)
        {
            switch (equipmentConstraint.ConstraintType)
            {
                case ConstraintType.PumpState:
                    foreach (var e in equipmentConstraintPumpGroupElements)
                    {
                        if (string.IsNullOrEmpty(e.ModelEntityIdentifier))
                            throw new NotSupportedException("Model entity identifier is not defined.");
                        yield return CreatePumpGroupElementControlRule(e, context, equipmentConstraint, PumpStoppedValue);
                    }

                    break;
                case ConstraintType.PumpFlow:
                    // The total flow is handed out greedily in element order, each pump taking up
                    // to its MaximumPumpFlow from what remains. For a total of 150 over pumps with
                    // maxima 100, 80 and 60, the rules get 100, 50 and 0. Pumps reached after the
                    // total is used up still get a rule, with flow 0, and a missing value gives 0
                    // to every pump.
                    double flowRemainingValue = equipmentConstraint.Value ?? 0;

                    foreach (var e in equipmentConstraintPumpGroupElements)
                    {
                        if (string.IsNullOrEmpty(e.ModelEntityIdentifier))
                            throw new NotSupportedException("Model entity identifier is not defined.");

                        double calculatedValue;
                        if (flowRemainingValue <= e.MaximumPumpFlow)
                        {
                            calculatedValue = flowRemainingValue;
                            flowRemainingValue = 0;
                        }
                        else
                        {
                            calculatedValue = e.MaximumPumpFlow;
                            flowRemainingValue -= e.MaximumPumpFlow;
                        }


                        yield return CreatePumpGroupElementControlRule(e, context, equipmentConstraint, calculatedValue);
                    }

                    break;
                default:
                    throw new NotSupportedException($"Equipment constraint control rule type not supported '{equipmentConstraint.ConstraintType}'");
            }
        }

        /// <summary>
        /// Passes the element's model identifier as the link id of the rule.
        /// </summary>
        private ControlRuleBase CreatePumpGroupElementControlRule(EquipmentConstraintPumpGroupElement pumpGroupElement,
            IEquipmentConstraintControlRuleConversionContext context, EquipmentConstraint equipmentConstraint, double flowValue)
        {
            return ConvertPumpGroupElementRule(context, equipmentConstraint, pumpGroupElement.ModelEntityIdentifier, flowValue);
        }
    }
}
