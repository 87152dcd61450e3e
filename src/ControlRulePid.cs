/*
 * Plain settable holder for three coefficients, with no validation.
 */
namespace FendaVia.Influx.Model.Hydraulic;

public class ControlRulePid
{
    public double Proportional { get; set; }

    public double Integral { get; set; }

    public double Derivate { get; set; }
}
