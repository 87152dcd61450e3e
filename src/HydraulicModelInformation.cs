namespace FendaVia.Influx.Model.Hydraulic
{
	/// <summary>
	/// Information shared by the hydraulic model contracts.
	/// </summary>
	public static class HydraulicModelInformation
	{
		/// <summary>
		/// The data contract namespace of the hydraulic model types.
		/// </summary>
		public const string DataContractNamespace = Consts.DataContractNamespace;
	}
}
