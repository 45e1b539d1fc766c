// Stand-in for the IEC 61131 engineering tool's prototype library, which no package registry
// serves. It holds only the attributes that the CalraZo function block uses; the engineering
// tool reads them to describe the block, and at run time they carry no behaviour.
using System;

namespace Iec61131.Engineering.Prototypes.Types
{
    /// <summary>
    /// Marks a class as an IEC function block.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FunctionBlockAttribute : Attribute
    {
    }
}

namespace Iec61131.Engineering.Prototypes.Common
{
    /// <summary>
    /// The IEC data type of a variable, such as "UDINT".
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DataTypeAttribute : Attribute
    {
        public DataTypeAttribute(string typeName)
        {
        }
    }
}

namespace Iec61131.Engineering.Prototypes.Variables
{
    /// <summary>
    /// Marks a field as a VAR_OUTPUT of the block.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OutputAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field as a local VAR of the block.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalAttribute : Attribute
    {
    }
}

namespace Iec61131.Engineering.Prototypes.Methods
{
    /// <summary>
    /// Marks the method that runs once at the very first start of the program.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class InitializationAttribute : Attribute
    {
    }
}

namespace Iec61131.Engineering.Prototypes.Code
{
    /// <summary>
    /// Marks the block's cyclic code body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExecutionAttribute : Attribute
    {
    }
}
