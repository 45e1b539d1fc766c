using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables, Hidden = true)]
    public class UnitsAttribute : Attribute
    {
        private string unitsString;

        public string UnitsString
        {
            get
            {
                return this.unitsString;
            }
        }

        public UnitsAttribute(string unitsString)
        {
            this.unitsString = unitsString;
        }
    }
}
