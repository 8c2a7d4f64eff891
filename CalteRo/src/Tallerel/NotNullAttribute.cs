using System;

namespace Tallerel
{
    /// <summary>
    /// Marks a parameter, field, property or return value that must not be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Method)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
