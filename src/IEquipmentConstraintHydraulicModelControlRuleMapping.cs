/*
 * Ties a control rule mapping to a plant entity by mnemonic.
 */
namespace FendaVia.Influx.Model.Hydraulic
{
    public interface IEquipmentConstraintHydraulicModelControlRuleMapping
    {
        string PlantEntityMnemonic { get; set; }
    }
}
