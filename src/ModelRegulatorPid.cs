/*
 * Stores the three gains of a PID regulator as persisted configuration. Convert copies them into a
 * ControlRulePid.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(ModelRegulatorPid),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelRegulatorPid))]
public class ModelRegulatorPid
{
	[DataMember(Name = nameof(Proportional))]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(Proportional))]
	public double Proportional { get; set; }

	[DataMember(Name = nameof(Integral))]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(Integral))]
	public double Integral { get; set; }

	[DataMember(Name = nameof(Derivate))]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(Derivate))]
	public double Derivate { get; set; }

	/// <summary>
	/// Returns a new ControlRulePid filled field by field from the current values, so later edits
	/// to this object do not change it.
	/// </summary>
	public ControlRulePid Convert()
	{
		return new ControlRulePid
		{
			Derivate = this.Derivate,
			Integral = this.Integral,
			Proportional = this.Proportional
		};
	}
}
