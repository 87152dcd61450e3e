/*
 * Describes a piece of equipment attached to a network node at an offset in meters. The equipment
 * is held through an entity reference, and that reference is what gets persisted. Two validation
 * passes apply. The contextual pass only requires the reference to be set. The
 * configuration-version pass accepts only SensorWithLevel or RectangularGate equipment and adds a
 * NotSupported error for anything else.
 */
using System.ComponentModel.DataAnnotations;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// The Model attached equipment info.
    /// </summary>
    [DataContract(Namespace = @"http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ModelAttachedEquipmentInfo))]
    public class ModelAttachedEquipmentInfo : IContextualValidatableObject, IConfigurationVersionValidatableObject
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ModelAttachedEquipmentInfo()
        {
            // Created up front so that the Equipment getter and setter always have a reference
            // object to go through.
            EquipmentReference = new EntityReference<InfluxEntity>(false);
        }
        
        /// <summary>
        /// The node on which the equipment is attached.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Node))]
        [Required]
        public string Node { get; set; }
        
        /// <summary>
        /// Offset, in meters, from the node.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.OffsetInMeters))]
        [Required]
        public double OffsetInMeters { get; set; }
        
        /// <summary>
        /// Not a data member itself. Reads and writes pass through EquipmentReference, which is the
        /// member that gets persisted.
        /// </summary>
        public InfluxEntity Equipment { get => EquipmentReference.Instance; set => EquipmentReference.Instance = value; }

        /// <summary>
        /// A reference to the Equipment.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Equipment))]
        [Required]
        private EntityReference<InfluxEntity> EquipmentReference { get; set; }

        /// <summary>
        /// Only the presence of the reference is checked here; the equipment's type is checked in
        /// the configuration-version overload.
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
            context.CheckEntityReferenceIsNotNull(this, EquipmentReference);
        }
        
        public void Validate(IConfigurationVersionObjectValidationContext context)
        {
            // IsInstanceOfType also accepts subclasses of these types. The error text lists the
            // allowed names joined by commas, for example "SensorWithLevel,RectangularGate".
            var allowedEquipmentTypes = new[] {
                typeof(SensorWithLevel),
                typeof(RectangularGate)
            };
            
            // A null Equipment fails the type test and is named by an empty name.
            if (!allowedEquipmentTypes.Any(type => type.IsInstanceOfType(Equipment)))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.NotSupported, 
                    string.Format(HydraulicResourcesUI.WrongBranchAttachedEquipmentType, Equipment?.Name, string.Join(",", allowedEquipmentTypes.Select(x => x.Name)))));
            }
        }
    }
}
