// Stand-in for the platform's localizable texts: strings read from generated resource classes, and display-name attributes.
namespace FendaVia.Em2s;

using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

/// <summary>A text evaluated when read, so it follows the current UI culture of the resource class.</summary>
public class LocalizableString
{
    private readonly Func<string> text;

    private LocalizableString(Func<string> text)
    {
        this.text = text;
    }

    /// <summary>The static string property <paramref name="resourceName"/> of a resource class (the name itself if there is none).</summary>
    public static LocalizableString FromResource(Type resourceType, string resourceName) =>
        new LocalizableString(() =>
            resourceType.GetProperty(resourceName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as string
            ?? resourceName);

    /// <summary>A resource read through an expression such as <c>() => Resources.Key</c>.</summary>
    public static LocalizableString FromResource(Expression<Func<string>> resource) => new LocalizableString(resource.Compile());

    public static LocalizableString FromFormatCurrentCulture(string format, params object[] args) =>
        new LocalizableString(() => args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args));

    public static explicit operator string(LocalizableString value) => value?.ToString();

    public override string ToString() => text();
}

/// <summary>Names the resource holding the display name of a type or member (validation messages show it).</summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public class LocalizableDisplayNameAttribute : Attribute
{
    public LocalizableDisplayNameAttribute(Type resourceType, string resourceName)
    {
        DisplayName = LocalizableString.FromResource(resourceType, resourceName);
    }

    public LocalizableString DisplayName { get; }
}

/// <summary>Names the resource holding the display name of an enum member (the stand-in shows none).</summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class LocalizableEnumMemberDisplayNameAttribute : Attribute
{
    public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string resourceName)
    {
    }
}
