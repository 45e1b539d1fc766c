/*
 * Attribute that marks an element as visible or not visible to the PLC side. It may be placed on
 * assemblies, types, methods, properties, fields, events and delegates, but not on constructors or
 * parameters.
 */
using System;

namespace Eclr.Rennoren
{
    [AttributeUsage(
        AttributeTargets.Assembly
        | AttributeTargets.Class
        | AttributeTargets.Struct
        | AttributeTargets.Enum
        | AttributeTargets.Method
        | AttributeTargets.Property
        | AttributeTargets.Field
        | AttributeTargets.Event
        | AttributeTargets.Interface
        | AttributeTargets.Delegate
        )]
    public class PlcVisibleAttribute : Attribute
    {

        public PlcVisibleAttribute(bool isVisible)
        {
            IsVisible = isVisible;
        }
        /// <summary>
        /// The setter is private, so the value passed to the constructor cannot change later.
        /// </summary>
        public bool IsVisible { get; private set; }
    }
}
