using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables, Hidden = true)]
    public class EURangeAttribute : Attribute
    {
        private float minRange;
        private float maxRange;

        public float MinRange
        {
            get
            {
                return this.minRange;
            }
        }

        public float MaxRange
        {
            get
            {
                return this.maxRange;
            }
        }

        /// <summary>
        /// Both values are stored exactly as given, and nothing checks that minRange is below
        /// maxRange.
        /// </summary>
        public EURangeAttribute(float minRange, float maxRange)
        {
            this.minRange = minRange;
            this.maxRange = maxRange;
        }
    }
}
