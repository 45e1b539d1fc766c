using System;

namespace Eclr
{
    /// <summary>
    /// Marks a type whose storage or body the controller's native runtime provides.
    /// </summary>
    public class NativeAttribute : Attribute
    {
    }
}
