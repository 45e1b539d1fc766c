/*
 * Static queries on runtime type handles, marked [Native]. They report whether a handle is an IEC
 * string, an IEC wide string, an array or an IEC array, and give an IEC array's element type,
 * length and lower bound.
 */
using System;
using Eclr.Rennoren;
using System.Iec61131Lib;

namespace Eclr.Rennoren
{

    [Native]
    public static class TypeInfo
    {
        public static bool IsIecString(nuint rthndl)
        {
            return false;
        }

        public static bool IsIecWString(nuint rthndl)
        {
            return false;
        }

        public static bool IsArray(nuint rthndl)
        {
            return false;
        }

        public static bool IsIecArray(nuint rtthndl)
        {
            return false;
        }

        public static bool GetIecArrayProperty(nuint rtthArray, out nuint rtthElem, out int length, out int loBounds)
        {
            // Every out value is set before the return, so a false result leaves them all zero.
            rtthElem = System.UIntPtr.Zero;
            length = 0;
            loBounds = 0;

            return false;
        }        
    }
}
