// Stand-in for the platform's XML helpers used to store run records.
using System.Globalization;
using System.Xml.Linq;

namespace FendaVia.Influx.Execution;

public static class XElementExtensions
{
    /// <summary>Adds the value as an invariant-culture attribute (dates round-trip "o"); a null value adds nothing.</summary>
    public static void AddAttribute(this XElement element, string name, object value)
    {
        string text = value switch
        {
            null => null,
            DateTime time => time.ToString("o", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
        if (text != null)
        {
            element.SetAttributeValue(name, text);
        }
    }
}
