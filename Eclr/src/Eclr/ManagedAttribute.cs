using System;

namespace Eclr
{
    /// <summary>
    /// Marks a type or method that stays managed code on the controller.
    /// </summary>
    public class ManagedAttribute : Attribute
    {
    }
}
