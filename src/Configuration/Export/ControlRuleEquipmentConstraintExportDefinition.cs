/*
 * Turns equipment constraint entities into a single tabular export. Export keeps only the
 * EquipmentConstraints among the given entities and writes the header row first. It then appends
 * the rows that GetExportLines produces for each constraint and wraps everything in one
 * ConfigurationExport named by FileName. Each row holds the parent constraint name, a model entity
 * identifier, a plant entity mnemonic and a maximum pump flow, and the flow is left blank for
 * single-element rule mappings.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration.Export;

namespace FendaVia.Influx.Model.Hydraulic.Configuration.Export
{
    public class ControlRuleEquipmentConstraintExportDefinition : IConfigurationEntityExportDefinition
    {
        /// <summary>
        /// The export name is resolved in the current culture on every read, so it follows the UI
        /// language active at export time.
        /// </summary>
        internal static string FileName
        {
            get { return (string)LocalizableString.FromFormatCurrentCulture(HydraulicResourcesUI.ExportDefinitionLabelEquipmentConstraints); }
        }

        /// <summary>
        /// The four header texts are fixed strings in the same order as the cells that
        /// GetExportLines writes, so any reordering must change both places together.
        /// </summary>
        internal static string HeaderParentEquipmentConstraints
        {
            get { return "Parent equipment constraints"; }
        }

        internal static string HeaderModelEntityIdentifier
        {
            get { return "Model entity identifier"; }
        }

        internal static string HeaderPlantEntityMnemonic
        {
            get { return "Plant entity mnemonic"; }
        }

        internal static string HeaderMaximumPumpFlow
        {
            get { return "Maximum pump flow"; }
        }

        /// <summary>
        /// When no EquipmentConstraints are present, the result still holds one export that
        /// contains only the header line.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities)
        {
            IEnumerable<EquipmentConstraints> filteredEntities = FilterEntities(entities);

            List<ConfigurationExportLine> lines = new List<ConfigurationExportLine>
            {
                GetHeader()
            };
            lines.AddRange(filteredEntities.SelectMany(GetExportLines));

            return new List<ConfigurationExport> { new ConfigurationExport(lines, FileName) };
        }

        /// <summary>
        /// Single-element rule mappings come first, one row each with an empty flow cell. Pump
        /// group mappings follow, one row per pump group element; the identifier and flow come from
        /// the element, but the mnemonic comes from its group. For example, one single-element
        /// mapping plus a group of three elements gives four rows, and only the last three carry a
        /// flow.
        /// </summary>
        public List<ConfigurationExportLine> GetExportLines(EquipmentConstraints equipmentConstraints)
        {
            List<ConfigurationExportLine> result = new List<ConfigurationExportLine>();

            foreach (EquipmentConstraintHydraulicSingleElementRuleMapping equipmentConstraintHydraulicSingleElementRule in equipmentConstraints.EquipmentConstraintHydraulicSingleElementRulesMapping)
            {
                result.Add(new ConfigurationExportLine(new List<string>
                {
                    equipmentConstraints.Name,
                    equipmentConstraintHydraulicSingleElementRule.ModelEntityIdentifier,
                    equipmentConstraintHydraulicSingleElementRule.PlantEntityMnemonic,
                    string.Empty
                }));
            }

            foreach (EquipmentConstraintPumpGroupControlRuleMapping equipmentConstraintPumpGroupControlRule in equipmentConstraints.EquipmentConstraintPumpGroupControlRulesMapping)
            {
                foreach (EquipmentConstraintPumpGroupElement equipmentConstraintPumpGroupElement in equipmentConstraintPumpGroupControlRule.EquipmentConstraintPumpGroupElements)
                {
                    result.Add(new ConfigurationExportLine(new List<string>
                    {
                        equipmentConstraints.Name,
                        equipmentConstraintPumpGroupElement.ModelEntityIdentifier,
                        equipmentConstraintPumpGroupControlRule.PlantEntityMnemonic,
                        ConfigurationExportHelper.Format(equipmentConstraintPumpGroupElement.MaximumPumpFlow)
                    }));
                }
            }

            return result;
        }

        public ConfigurationExportLine GetHeader()
        {
            return new ConfigurationExportLine(new List<string>
            {
                HeaderParentEquipmentConstraints,
                HeaderModelEntityIdentifier,
                HeaderPlantEntityMnemonic,
                HeaderMaximumPumpFlow
            });
        }

        /// <summary>
        /// OfType drops entities of any other type and null entries, so mixed entity lists can be
        /// passed in as they are.
        /// </summary>
        private static IEnumerable<EquipmentConstraints> FilterEntities(IEnumerable<EntityBase> entities)
        {
            return entities.OfType<EquipmentConstraints>();
        }
    }
}
