using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables, Hidden = true)]
    public class INVISIBLEAttribute : Attribute
    {
        public INVISIBLEAttribute()
        {
        }
    }
}
