// Stand-in for the platform's argument checks (ValidationHelper) and web-request checks (WebServiceValidationHelper).
namespace FendaVia.Em2s;

using System.Globalization;
using System.Runtime.CompilerServices;

/// <summary>Argument checks; each throws an ArgumentException (or subclass) naming the parameter, else returns the value.</summary>
public static class ValidationHelper
{
    public static T IsNotNull<T>(this T value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value is null)
        {
            throw new ArgumentNullException(parameterName);
        }

        return value;
    }

    public static string IsNotNullOrWhiteSpace(this string value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        IsNotNull(value, parameterName);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("The value must not be empty or white space.", parameterName);
        }

        return value;
    }

    public static string IsNotEmpty(this string value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        IsNotNull(value, parameterName);
        if (value.Length == 0)
        {
            throw new ArgumentException("The value must not be empty.", parameterName);
        }

        return value;
    }

    public static DateTime IsUtcDateTime(this DateTime value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException($"The date {value:O} must be a UTC date (kind is {value.Kind}).", parameterName);
        }

        return value;
    }

    public static DateTime HasNoMillisecond(this DateTime value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value.Ticks % TimeSpan.TicksPerSecond != 0)
        {
            throw new ArgumentException($"The date {value:O} must be a whole number of seconds.", parameterName);
        }

        return value;
    }

    public static DateTime IsGreaterThan(this DateTime value, DateTime minimum, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value <= minimum)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, $"The date must be after {minimum:O}.");
        }

        return value;
    }

    public static DateTime IsGreaterOrEqualThan(this DateTime value, DateTime minimum, [CallerArgumentExpression(nameof(value))] string parameterName = null)
    {
        if (value < minimum)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, $"The date must not be before {minimum:O}.");
        }

        return value;
    }

    public static IEnumerable<T> AllItemsAreNotNull<T>(this IEnumerable<T> values, [CallerArgumentExpression(nameof(values))] string parameterName = null)
    {
        IsNotNull(values, parameterName);
        if (values.Any(v => v is null))
        {
            throw new ArgumentException("The collection must not contain null items.", parameterName);
        }

        return values;
    }
}

/// <summary>A request argument is missing or malformed; the web host answers it with HTTP 400.</summary>
public class WebServiceValidationException : Exception
{
    public WebServiceValidationException(string message)
        : base(message)
    {
    }
}

/// <summary>Checks of web request arguments; failures throw <see cref="WebServiceValidationException"/>.</summary>
public static class WebServiceValidationHelper
{
    public static void IsNotNull(object value, string parameterName)
    {
        if (value is null)
        {
            throw new WebServiceValidationException($"The parameter '{parameterName}' is required.");
        }
    }

    public static void IsNotNullOrWhiteSpace(string value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new WebServiceValidationException($"The parameter '{parameterName}' must not be empty.");
        }
    }

    /// <summary>Parses an ISO 8601 date (UTC unless an offset is given) into a UTC date.</summary>
    public static DateTime ParseDateTime(string value, string parameterName)
    {
        if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime result))
        {
            throw new WebServiceValidationException($"The parameter '{parameterName}' is not a valid date: '{value}'.");
        }

        return result;
    }
}
