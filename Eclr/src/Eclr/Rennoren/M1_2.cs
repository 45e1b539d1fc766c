using System.Iec61131Lib;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    // M1_2 contains declarations at absolut address 2000 decimal as a bytearray with size 64
    // this declaration shall be used only in ProConOS for interaction between the runtime and the control executable

    [AT_M1(2000, 64)]
    [Native]
    static class M1_2
    {
        // this function returns the pointer at which m1_2 is loaded at the specified address
        // this function should only be used by ProConOS API, not by users
        unsafe public static void* GetMemPtr() { return null; }
    }
}
