/*
 * Publishes project identity into the M1_5.m1_5 and M1_6.m1_6 areas. The constructor refreshes
 * both values, and so does every later Epilog call.
 */
using System;
using System.Runtime.CompilerServices;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    class ProjectInfo : DcgNonGeneric
    {
        public ProjectInfo()
        {
            UpdateProjectInformation();
        }

        void UpdateProjectInformation()
        {
            UpdateProjectCompareData();
            UpdateProjectSign();
        }

        void UpdateProjectCompareData()
        {
            // The flag is reset to 0 first, so a later Epilog clears it if the image file is gone.
            M1_5.m1_5.IsProjectCompareDataAvailable = 0;

            if(Helper.ImageFileExist("cocrc.zip"))
                M1_5.m1_5.IsProjectCompareDataAvailable = 1;
        }

        void UpdateProjectSign()
        {
            // ProjectSign stays 0 when the image header is not valid.
            M1_6.m1_6.ProjectSign = 0;
            Environment.ImageHeader h;
            Environment.GetImageHeader(out h);
            if (h.IsValid)
            {
                // CodeSign is cast to ulong before the shift, which keeps its bits in the upper
                // half. For example, CodeSign 1 and MetaSign 2 give 0x0000000100000002.
                M1_6.m1_6.ProjectSign = (((ulong)h.CodeSign) << 32) | h.MetaSign;
            }
        }

        public override void Epilog(object o)
        {
            UpdateProjectInformation();
        }
    }
}
