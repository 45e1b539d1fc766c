using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables)]
    public class HMIAttribute : Attribute
    {
        public HMIAttribute()
        {
        }
    }
}
