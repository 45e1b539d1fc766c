using Iec61131.Engineering.Prototypes.Methods;
using Iec61131.Engineering.Prototypes.Types;
using Iec61131.Engineering.Prototypes.Common;
using Iec61131.Engineering.Prototypes.Variables;
using Iec61131.Engineering.Prototypes.Code;
using Eclr;

namespace CalraZo
{
    /// <summary>
    /// Function Block 'JalleRixBasicLANVOZO_FB_GetSysTickV01'.
    /// </summary>
    [FunctionBlock()]
    public class JalleRixBasicLANVOZO_FB_GetSysTickV01
    {
        //OUT
        //  Dieser Wert entspricht dem SystemTimerCounter.
        //  Er wird vom Setzen der letzten PLC in der Station im
    	//	Millisekundentakt gezaehlt und beim Ausschalten zurueckgesetzt
        [Output()]
        [DataType("UDINT")]
        public uint OUT_LUDI_PlcSysTickCntMilliseconds;
        [Output()]
        [DataType("UDINT")]
        public uint OUT_LUDI_DifferenceMilliseconds;
        //  Differenz in Mikrosekunden seit dem letzten Aufruf
        [Output()]
        [DataType("UDINT")]
        public uint OUT_LUDI_DifferenceMicroseconds;
        [Output()]
        [DataType("UDINT")]
        public uint OUT_LUDI_OverflowValue;
        [Output()]
        [DataType("UDINT")]
        public uint OUT_LUDI_CntOverflow1;
        [Output()]
        [DataType("UDINT")]
        public uint OUT_LUDI_CntOverflow2;
        [Output()]
        [DataType("UDINT")]
        public uint OUT_LUDI_MsSysTickCnt_klein;

        //LOCAL
        [Local()]
        public uint LUDI_MsSysTickCnt_Last;
        public uint LUDI_MsSysTickCnt_klein_Last;
        public uint LUDI_MsSysTickCnt_AfterOverflow;
        public uint LUDI_MicrosecondDifferenceLast;

        /// <summary>
        /// Initialization method. This method can be used for initialization of e.g. function block's
        /// variables. It is executed only once at very first start of the program. It will not be executed afterwards.
        /// </summary>
        [Initialization()]
        public void __Init()
        {
            OUT_LUDI_OverflowValue = uint.MaxValue;
        }

        [Execution()]
        public void __Process()
        {
            OUT_LUDI_MsSysTickCnt_klein = Environment.GetMicroTickCount()/1000;
            // A drop in the millisecond value below the last cycle's value is taken as a wrap of
            // the microsecond timer. On the first cycle the last value is zero, so no wrap is
            // counted.
            if (OUT_LUDI_MsSysTickCnt_klein < LUDI_MsSysTickCnt_klein_Last)
            {
                OUT_LUDI_CntOverflow1++;
                // A 32-bit microsecond counter wraps after 4294967.296 ms, so each wrap adds
                // 4294967 ms to the continuous counter, which drops about 0.3 ms per wrap.
                LUDI_MsSysTickCnt_AfterOverflow = LUDI_MsSysTickCnt_AfterOverflow+4294967;
            }
            OUT_LUDI_PlcSysTickCntMilliseconds = LUDI_MsSysTickCnt_AfterOverflow + OUT_LUDI_MsSysTickCnt_klein;
            // This must be stored after the wrap check, or the next cycle would compare against
            // the current value.
            LUDI_MsSysTickCnt_klein_Last = OUT_LUDI_MsSysTickCnt_klein;

            // The continuous millisecond counter can itself wrap at the 32-bit limit, so this
            // branch takes the difference across that wrap.
            if (OUT_LUDI_PlcSysTickCntMilliseconds < LUDI_MsSysTickCnt_Last)
            {
                OUT_LUDI_CntOverflow2++;
                OUT_LUDI_DifferenceMilliseconds = OUT_LUDI_PlcSysTickCntMilliseconds + (uint.MaxValue-LUDI_MsSysTickCnt_Last) + 1;
            }
            else
                OUT_LUDI_DifferenceMilliseconds = OUT_LUDI_PlcSysTickCntMilliseconds - LUDI_MsSysTickCnt_Last;
            LUDI_MsSysTickCnt_Last = OUT_LUDI_PlcSysTickCntMilliseconds;

            // On the first cycle this difference is the full timer value, because the stored value
            // starts at zero.
            uint microseconds = Environment.GetMicroTickCount();
            OUT_LUDI_DifferenceMicroseconds = microseconds - LUDI_MicrosecondDifferenceLast;
            LUDI_MicrosecondDifferenceLast = microseconds;
        }
    }
}
