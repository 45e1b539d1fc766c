using System;
using System.Collections.Generic;
using System.Reflection;

namespace Eclr
{
    /// <summary>
    /// Field queries of the controller's runtime on runtime field handles.
    /// </summary>
    public static class FieldInfo
    {
        /// <summary>
        /// Whether the field carries an attribute of that class name; index is its position among
        /// the field's attributes, -1 when absent.
        /// </summary>
        public static bool HasAttributeAnsi(nuint fieldHandle, string attributeName, out int index)
        {
            System.Reflection.FieldInfo field = System.Reflection.FieldInfo.GetFieldFromHandle(RuntimeFieldHandle.FromIntPtr((IntPtr)fieldHandle));
            IList<CustomAttributeData> attributes = field.GetCustomAttributesData();
            for (index = 0; index < attributes.Count; index++)
            {
                if (attributes[index].AttributeType.Name == attributeName)
                    return true;
            }
            index = -1;
            return false;
        }
    }
}
