/*
 * Builds the control rules for one hydraulic run. It gathers the model control rules under each
 * configured control rule group and converts each one for the run window. It then adds rules
 * converted from equipment constraints and passes the whole list through the merge service. The
 * equipment constraint part runs only when the run configuration has at least one single-element
 * or pump-group mapping and the constraint manager returns constraints overlapping the run window.
 * Every return path merges whatever rules have been collected so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.EquipmentConstraint;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelControlRuleBuilder : IHydraulicModelControlRuleBuilder
    {
        /// <summary>
        /// Turns equipment constraints plus their hydraulic mappings into control rules, and is
        /// only used once mappings and overlapping constraints both exist.
        /// </summary>
        private readonly IEquipmentConstraintControlRuleConverterService equipmentConstraintControlRuleConverterService;
        private readonly IControlRuleMergeService controlRuleMergeService;
        private readonly IEquipmentConstraintManager equipmentConstraintManager;

        public HydraulicModelControlRuleBuilder(
            IEquipmentConstraintControlRuleConverterService equipmentConstraintControlRuleConverterService,
            IControlRuleMergeService controlRuleMergeService, IEquipmentConstraintManager equipmentConstraintManager)
        {
            this.equipmentConstraintControlRuleConverterService = equipmentConstraintControlRuleConverterService;
            this.controlRuleMergeService = controlRuleMergeService;
            this.equipmentConstraintManager = equipmentConstraintManager;
        }

        public IEnumerable<ControlRuleBase> BuildControlRules(IInfluxTaskExecutionContext context,
            HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration)
        {
            // Rules from all groups go into one flat list in group order before any conversion
            // happens.
            var modelControlRules = new List<ModelControlRuleBase>();
            foreach (var controlRuleGroup in runConfiguration.ControlRuleGroups)
            {
                modelControlRules.AddRange(context.EntityStore.GetChildren<ModelControlRuleBase>(controlRuleGroup));
            }

            var controlRules = new List<ControlRuleBase>();
            foreach (var modelControlRule in modelControlRules)
            {
                // Each rule is converted against the time of forecast, the run start and end, and
                // the model's interval-reduction flag. Convert returns a sequence, so one model
                // rule may yield several control rules or none.
                var convertQuery = new ControlRuleConvertQuery(
                    modelControlRule,
                    startInfo.TimeOfForecast,
                    startInfo.StartTime,
                    startInfo.EndTime,
                    runConfiguration.Model.ReduceControlRulesIntervals);
                controlRules.AddRange(modelControlRule.Convert(context, convertQuery));
            }

            //EquipmentConstraints:
            var equipmentsConstraints = runConfiguration.EquipmentsConstraints;
            // Mappings from every constraint configuration are flattened into one array per kind,
            // so one configuration contributing nothing doesn't block the others.
            var equipmentConstraintHydraulicSingleElementRuleMappings = equipmentsConstraints.SelectMany(c => c.EquipmentConstraintHydraulicSingleElementRulesMapping).ToArray();
            var pumpGroupControlRuleMappings = equipmentsConstraints.SelectMany(c => c.EquipmentConstraintPumpGroupControlRulesMapping).ToArray();
            // With no mappings of either kind, constraints could not be tied to model elements, so
            // the constraint manager is not queried at all.
            if (equipmentConstraintHydraulicSingleElementRuleMappings.Length == 0 && pumpGroupControlRuleMappings.Length == 0)
            {
                return controlRuleMergeService.Merge(controlRules);
            }

            var query = new EquipmentConstraintQuery()
                {StartDate = startInfo.StartTime, EndDate = startInfo.EndTime};
            // Only constraints that overlap the run window are kept: StartDate < EndTime and
            // EndDate > StartTime. For a run from 06:00 to 12:00, a constraint from 04:00 to 06:00
            // is dropped, while one from 11:00 to 14:00 is kept. The helper then truncates the
            // kept constraints to the window and filters them, using the time of forecast as well.
            var equipmentConstraints = EquipmentConstraintFilteringHelper.TruncateAndFilterConstraints(
                equipmentConstraintManager.Get(query)
                    .Where(c => c.StartDate < startInfo.EndTime && c.EndDate > startInfo.StartTime),
                 startInfo.StartTime, startInfo.EndTime, startInfo.TimeOfForecast).ToArray();
            // If no constraint survives filtering, only the converted model rules are merged.
            if (equipmentConstraints.Length == 0)
            {
                return controlRuleMergeService.Merge(controlRules);
            }

            var conversionContext =
                new EquipmentConstraintControlRuleConversionContext(context.EntityStore, runConfiguration.Model, startInfo.TimeOfForecast,
                    startInfo.StartTime, startInfo.EndTime);

            // Both mapping kinds go into the same mapping collection on the conversion context.
            // The converter's rules are appended after the model rules, so the merge sees model
            // rules first.
            conversionContext.EquipmentConstraintHydraulicModelMapping.AddRange(equipmentConstraintHydraulicSingleElementRuleMappings);
            conversionContext.EquipmentConstraintHydraulicModelMapping
                .AddRange(pumpGroupControlRuleMappings);
            conversionContext.EquipmentConstraints.AddRange(equipmentConstraints);
            controlRules.AddRange(equipmentConstraintControlRuleConverterService.ConvertEquipmentConstraintToControlRule(conversionContext));

            return controlRuleMergeService.Merge(controlRules);
        }
    }
}
