/*
 * Holds two lists of equipment-constraint mappings for a hydraulic model element and checks them
 * for duplicates when the configuration is validated. OnValidate runs the base checks and then
 * builds four groupings: pump group mappings by plant entity mnemonic, the model identifiers of
 * every element across all pump groups, single-element mappings by model identifier, and
 * single-element mappings by plant entity mnemonic. Each grouping that has a repeated key adds one
 * error listing those keys in quotes. Validation only adds errors to the context and never changes
 * the lists.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Name = "EquipmentConstraints", Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "EquipmentConstraintsControlRule")]
    public class EquipmentConstraints : HydraulicModelElement
    {
        /// <summary>
        /// Protected, so only subclasses can create it; deserialization skips this constructor, and
        /// a collection it leaves null reads as a new empty one.
        /// </summary>
        protected EquipmentConstraints()
        {
            EquipmentConstraintHydraulicSingleElementRulesMapping = new System.Collections.ObjectModel.Collection<EquipmentConstraintHydraulicSingleElementRuleMapping>();
            EquipmentConstraintPumpGroupControlRulesMapping = new System.Collections.ObjectModel.Collection<EquipmentConstraintPumpGroupControlRuleMapping>();
        }

        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "EquipmentConstraintHydraulicSingleElementMapping")]
        [DataMember]
        [ConfigurationPersistable]
        public System.Collections.ObjectModel.Collection<EquipmentConstraintHydraulicSingleElementRuleMapping> EquipmentConstraintHydraulicSingleElementRulesMapping { get => field ??= new(); set; }

        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "EquipmentConstraintPumpGroupControlRuleMapping")]
        [DataMember]
        [ConfigurationPersistable]
        public System.Collections.ObjectModel.Collection<EquipmentConstraintPumpGroupControlRuleMapping> EquipmentConstraintPumpGroupControlRulesMapping { get => field ??= new(); set; }

        /// <summary>
        /// The four checks are independent. A configuration with several kinds of duplicates gets
        /// one error per kind, and no check stops the others.
        /// </summary>
        protected override void OnValidate(FendaVia.Em2s.IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);
            // Groups are keyed on the raw string with the default comparer, so matching is
            // case-sensitive, and two mappings with a null mnemonic also form a duplicate group.
            var pumpGroupDuplicates = EquipmentConstraintPumpGroupControlRulesMapping
                .GroupBy(m => m.PlantEntityMnemonic)
                .Where(g => g.Count() > 1)
                .ToList();
            // Elements from all pump groups are flattened first, so an identifier is reported when
            // it is used in two different groups and also when it repeats inside one group. For
            // example, groups A{x, y} and B{y} yield one duplicate key, y.
            var pumpGroupModelIdentifierDuplicates = EquipmentConstraintPumpGroupControlRulesMapping
                .SelectMany(m => m.EquipmentConstraintPumpGroupElements)
                .Select(e => e.ModelEntityIdentifier)
                .GroupBy(s => s)
                .Where(g => g.Count() > 1)
                .ToList();

            if (pumpGroupDuplicates.Any())
            {
                // Keys are quoted and joined with commas. For example, duplicate mnemonics P1 and
                // P2 give "P1", "P2", which fills the placeholder in the resource message.
                string errors = string.Join(", ", pumpGroupDuplicates.Select(s => $"\"{s.Key}\""));
                string errorMessage = string.Format(HydraulicResourcesUI.MultiplePumpGroupEquipmentConstraintEntityMessage, string.Join(", ", new string[] { errors }));
                context.AddError(new FendaVia.Em2s.ObjectValidationError(
                                        FendaVia.Em2s.ObjectValidationErrorType.ErrorValidationObject,
                                        errorMessage));
            }

            // A key that repeats three times still forms a single group, so it is named once in
            // the message.
            if (pumpGroupModelIdentifierDuplicates.Any())
            {
                IEnumerable<string> stringIdentifiers = pumpGroupModelIdentifierDuplicates.Select(s => $"\"{s.Key}\"");
                string errorMessage = string.Format(HydraulicResourcesUI.MultiplePumpGroupModelIdentifierMessage, string.Join(", ", stringIdentifiers));
                context.AddError(new FendaVia.Em2s.ObjectValidationError(
                                        FendaVia.Em2s.ObjectValidationErrorType.ErrorValidationObject,
                                        errorMessage));
            }

            // Each model entity may be targeted by at most one single-element mapping.
            var equipmentConstraintDuplicates = EquipmentConstraintHydraulicSingleElementRulesMapping
                .GroupBy(m => m.ModelEntityIdentifier)
                .Where(g => g.Count() > 1)
                .ToList();
            // Each plant entity mnemonic may also appear in at most one single-element mapping.
            // Together with the check above, this makes the single-element mapping one-to-one on
            // both sides.
            var entityOneToOneDuplicates = EquipmentConstraintHydraulicSingleElementRulesMapping
                .GroupBy(m => m.PlantEntityMnemonic)
                .Where(g => g.Count() > 1)
                .ToList();

            if (equipmentConstraintDuplicates.Any())
            {
                IEnumerable<string> stringModelIdentifiers = equipmentConstraintDuplicates.Select(s => $"\"{s.Key}\"");
                string errorMessage = string.Format(HydraulicResourcesUI.MultipleModelIdentifierMessage, string.Join(", ", stringModelIdentifiers));
                context.AddError(new FendaVia.Em2s.ObjectValidationError(
                                        FendaVia.Em2s.ObjectValidationErrorType.ErrorValidationObject,
                                        errorMessage));
            }

            // This error uses its own resource message, separate from the pump group mnemonic
            // error, so the user can tell which list holds the repeated entity.
            if (entityOneToOneDuplicates.Any())
            {
                IEnumerable<string> entityNames = entityOneToOneDuplicates.Select(s => $"\"{s.Key}\"");
                string errorMessage = string.Format(HydraulicResourcesUI.MultipleEquipmentConstraintEntityMessage, string.Join(", ", entityNames));
                context.AddError(new FendaVia.Em2s.ObjectValidationError(
                                       FendaVia.Em2s.ObjectValidationErrorType.ErrorValidationObject,
                                       errorMessage));
            }
        }
    }
}
