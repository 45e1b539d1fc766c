using System;
using System.Reflection;

namespace Eclr
{
    /// <summary>
    /// Type lookups of the controller's runtime; a handle is a runtime type handle, 0 for none.
    /// </summary>
    public static class TypeInfo
    {
        public static nuint GetTypeAnsi(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                    return (nuint)type.TypeHandle.Value;
            }
            return 0;
        }

        public static Type GetTypeFromHandle(nuint handle)
        {
            if (handle == 0)
                return null;
            return Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr((IntPtr)handle));
        }

        /// <summary>
        /// The type that holds the running program's entry point.
        /// </summary>
        public static nuint GetMainEntryType()
        {
            Assembly image = Assembly.GetEntryAssembly();
            if (image == null || image.EntryPoint == null)
                return 0;
            return (nuint)image.EntryPoint.DeclaringType.TypeHandle.Value;
        }
    }
}
