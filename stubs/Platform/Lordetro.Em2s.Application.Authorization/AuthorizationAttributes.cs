// Stand-in for the platform's controller attributes: authorization (not enforced here) and the Newtonsoft JSON convention (the host formats JSON with Newtonsoft globally).
namespace Lordetro.Em2s.Application.Authorization;

/// <summary>Names the right a controller requires. The stand-in enforces nothing: every call goes through.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class GrantAttribute : Attribute
{
    public GrantAttribute(string right)
    {
    }
}

/// <summary>Marks a controller as formatting JSON with Newtonsoft; the host already does so for all controllers.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class NewtonsoftJsonConventionAttribute : Attribute
{
}
