using System;

namespace Eclr
{
    /// <summary>
    /// Marks a method that the firmware calls by name.
    /// </summary>
    public class ExportAttribute : Attribute
    {
    }
}
