using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables)]
    public class FalseLabelAttribute : Attribute
    {
        private string label;

        public string Label
        {
            get
            {
                return this.label;
            }
        }

        public FalseLabelAttribute(string label)
        {
            this.label = label;
        }
    }
}
