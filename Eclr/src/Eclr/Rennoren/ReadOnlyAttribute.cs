using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables, Hidden = true)]
    public class ReadOnlyAttribute : Attribute
    {
        public ReadOnlyAttribute()
        {
        }
    }
}
