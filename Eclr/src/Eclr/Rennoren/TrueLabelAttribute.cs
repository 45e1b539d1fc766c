using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    [PlcVisibleAttribute(true)]
    [PragmaUsageAttribute(PragmaTargets.Variables)]
    public class TrueLabelAttribute : Attribute
    {
        private string label;

        public string Label
        {
            get
            {
                return this.label;
            }
        }

        public TrueLabelAttribute(string label)
        {
            this.label = label;
        }
    }
}
