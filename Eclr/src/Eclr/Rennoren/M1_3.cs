using System.Iec61131Lib;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    // M1_3 contains declarations at absolut address 3000 decimal as a bytearray with size 128
    // this declaration shall be used only in ProConOS for interaction between the runtime and the control executable

    [AT_M1(3000, 128)]
    [Native]
    static class M1_3
    {
        // this function returns the pointer at which m1_3 is loaded at the specified address
        // this function should only be used by ProConOS API, not by users
        unsafe public static void* GetMemPtr() { return null; }
    }
}
