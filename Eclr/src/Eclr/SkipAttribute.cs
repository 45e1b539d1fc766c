using System;

namespace Eclr
{
    /// <summary>
    /// Marks a type that the IEC compiler leaves out of the program.
    /// </summary>
    public class SkipAttribute : Attribute
    {
    }
}
