/*
 * Holds constants shared across the hydraulic model: the data contract namespace for its
 * serialized types, two control rule priorities, and a trace-source factory.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic
{
	[ExcludeFromCodeCoverage]
	static class Consts
	{
		public const string DataContractNamespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0";

		public const int EquipmentConstraintControlRulePriority = 1;

		public const int AquadvancedControlRulePriority = 0;

		public static TraceSource CreateTraceSource()
		{
			// Names the trace source after this class's namespace.
			return typeof(Consts).Namespace.Create();
		}
	}
}
