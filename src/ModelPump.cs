/*
 * Abstract pump link that extends the equipment merge with an extra description step.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
	public abstract class ModelPump : ModelEquipmentLink
	{
		public ModelPump() { }

		/// <summary>
		///     Updates unsynchronized
		/// </summary>
		public override bool UpdateModelFields(ModelEquipment entity)
		{
            bool modified = base.UpdateModelFields(entity);

            ModelPump model = entity as ModelPump;

			// Runs after the base merge, which skipped blank descriptions, so an incoming empty
			// description still replaces a current "intake".
			if (!Description.Equals(model.Description))
			{
				Description = model.Description;
				modified    = true;
			}

			return modified;
		}
	}
}
