// Stand-in for the platform's quantities: a physical quantity with the unit values are shown in, and the lookup by standard quantity.
using System.Globalization;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;

namespace FendaVia.Em2s;

/// <summary>A quantity entity; values are stored in its base unit and shown in its display unit.</summary>
public class Quantity : EntityBase
{
    [DataMember]
    [ConfigurationPersistable]
    public StandardQuantities StandardQuantity { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    public QuantityDisplayConfiguration DisplayConfiguration { get; set; } = new();

    /// <summary>value * Factor + Offset of the display unit (the value itself without one).</summary>
    public double? ScaleToDisplayUnit(double value)
    {
        var unit = DisplayConfiguration?.DisplayUnit;
        return unit is null ? value : value * unit.Factor + unit.Offset;
    }

    /// <summary>
    /// The value in display unit, rounded to <paramref name="decimals"/> when given; its text is rounded to
    /// <paramref name="decimals"/> or else to the unit's decimals, followed by the unit symbol.
    /// </summary>
    public ClientFormattedDoubleValue ConvertAndFormatToDisplayUnit(double? value, int? decimals = null)
    {
        var scaled = value.HasValue ? ScaleToDisplayUnit(value.Value) : null;
        if (scaled.HasValue && decimals.HasValue)
        {
            scaled = Math.Round(scaled.Value, decimals.Value);
        }

        var unit = DisplayConfiguration?.DisplayUnit;
        var shownDecimals = decimals ?? unit?.Decimals;
        var shown = scaled.HasValue && shownDecimals.HasValue ? Math.Round(scaled.Value, shownDecimals.Value) : scaled;
        return new ClientFormattedDoubleValue
        {
            Value = scaled,
            FormattedValue = shown.HasValue ? $"{shown.Value.ToString(CultureInfo.InvariantCulture)} {unit?.Symbol}".TrimEnd() : null,
        };
    }
}

public class QuantityDisplayConfiguration
{
    [DataMember]
    [ConfigurationPersistable]
    public QuantityUnit DisplayUnit { get; set; }
}

/// <summary>A unit: display value = base value * Factor + Offset.</summary>
public class QuantityUnit
{
    [DataMember]
    [ConfigurationPersistable]
    public string Symbol { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    public double Factor { get; set; } = 1;

    [DataMember]
    [ConfigurationPersistable]
    public double Offset { get; set; }

    /// <summary>Decimals shown in formatted values; null shows the value as is.</summary>
    [DataMember]
    [ConfigurationPersistable]
    public int? Decimals { get; set; }
}

public interface IQuantityService
{
    Quantity GetQuantity(StandardQuantities quantity);
}

/// <summary>Finds quantities among the loaded entities.</summary>
public class QuantityService : IQuantityService
{
    private readonly IExecutionEntityStore entityStore;

    public QuantityService(IExecutionEntityStore entityStore) => this.entityStore = entityStore;

    /// <summary>The quantity whose mnemonic is the enum name, else the one declaring that standard quantity, or null.</summary>
    public Quantity GetQuantity(StandardQuantities quantity)
    {
        var quantities = entityStore.GetEntities<Quantity>().ToList();
        return quantities.FirstOrDefault(q => q.Mnemonic == quantity.ToString())
               ?? quantities.FirstOrDefault(q => q.StandardQuantity == quantity);
    }
}
