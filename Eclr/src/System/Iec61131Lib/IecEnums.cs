/*
 * Declares IEC value format categories, from specific integer widths to broad Any groups, and the
 * location prefixes I, Q and M0 to M3.
 */
namespace System.Iec61131Lib
{
    public enum IecFormatTypeSpec
    {
        Undefined = 0,
        AnySigned = 1,
        Sint = 2,
        Int = 3,
        Dint = 4,
        Lint = 5,
        AnyUnsigned = 6,
        AnyBit = 7,
        AnyReal = 8,
        AnyTime = 9,
        Time = 10,
        LTime = 11,
        Any = 12
    }

    public enum LocationPrefix
    {
        I = 1,
        Q = 2,
        M0 = 3,
        M1 = 4,
        M2 = 5,
        M3 = 6
    }
}
