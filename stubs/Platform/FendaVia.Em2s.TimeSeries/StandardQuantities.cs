// Stand-in for the platform's standard quantities: the physical quantities a series can be declared in.
namespace FendaVia.Em2s.TimeSeries;

public enum StandardQuantities
{
    Unspecified = 0,
    Length = 1,
    Percentage = 2,
    PercentageOpening = 3,
    RotationalSpeed = 4,
    Speed = 5,
    Time = 6,
    Volume = 7,
    VolumeFlow = 8,
    VolumeFlowRate = 9,
    WaterLevel = 10,
}

/// <summary>Declares the standard quantity of a series property.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class StandardInfluxQuantityAttribute : Attribute
{
    public StandardInfluxQuantityAttribute(StandardQuantities quantity)
    {
    }
}
