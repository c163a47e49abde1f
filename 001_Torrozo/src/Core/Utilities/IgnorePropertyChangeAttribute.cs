using System;

namespace Torrozo.Core.Utilities
{
    /// <summary>
    /// Leaves a view-model member out of the property-changed pass raised after each poll.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnorePropertyChangeAttribute : Attribute
    {
    }
}
