using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    /// <summary>
    /// Limits are set as named arguments; any left unset stays 0.
    /// </summary>
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables, Hidden = true)]
    public class AlarmLimitsAttribute : Attribute
    {
        public float Low { get; set; }
        public float High { get; set; }
        public float LowLow { get; set; }
        public float HighHigh { get; set; }

        public AlarmLimitsAttribute()
        {
        }
    }
}
