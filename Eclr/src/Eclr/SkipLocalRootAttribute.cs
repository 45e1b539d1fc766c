using System;

namespace Eclr
{
    /// <summary>
    /// Marker that the controller's runtime reads on a method; it has no effect under .NET.
    /// </summary>
    public class SkipLocalRootAttribute : Attribute
    {
    }
}
