using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// Represents a generic weir used in the hydraulic model.
    /// </summary>
    [DataContract(Namespace = HydraulicModelInformation.DataContractNamespace)]
    public abstract class ModelWeir : ModelEquipmentLink
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelWeir"/> class.
        /// </summary>
        protected ModelWeir() 
        {
        }
    }
}
