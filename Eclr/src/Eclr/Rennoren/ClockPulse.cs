/*
 * Generates four square-wave flags in M1_5.m1_5, each toggled whenever its countdown reaches zero.
 * Start sets all flags to 1 and arms isStarting. The next Maintain call with clock pulses enabled
 * only loads the countdowns, and later calls subtract elapsedTime and toggle the flags. Stop
 * clears the flags. Also declares two assembly attributes that name data types.
 */
using System;
using System.Iec61131Lib;

namespace Eclr.Rennoren
{
    internal static class ClockPulse
    {
        /// <summary>
        /// Each period is half a cycle, because the flag toggles once per period: Timer1sPeriod of
        /// 500000 elapsed units gives a full on-off cycle of 1000000.
        /// </summary>
        private const uint Timer1sPeriod = 500000;
        private const uint Timer2sPeriod = 1000000;
        private const uint Timer5sPeriod = 2500000;
        private const uint Timer10sPeriod = 5000000;

        /// <summary>
        /// Set by Start and consumed by the next enabled Maintain call, which loads the counters
        /// instead of counting down.
        /// </summary>
        private static bool isStarting;
        private static uint counter1s;
        private static uint counter2s;
        private static uint counter5s;
        private static uint counter10s;

        public static void Start()
        {
            M1_5.m1_5.ClockPulse1s = 1;
            M1_5.m1_5.ClockPulse2s = 1;
            M1_5.m1_5.ClockPulse5s = 1;
            M1_5.m1_5.ClockPulse10s = 1;
            isStarting = true;
        }

        public static void Stop()
        {
            isStarting = false;
            M1_5.m1_5.ClockPulse1s = 0;
            M1_5.m1_5.ClockPulse2s = 0;
            M1_5.m1_5.ClockPulse5s = 0;
            M1_5.m1_5.ClockPulse10s = 0;
        }

        public static void Maintain(uint elapsedTime)
        {
            // A nonzero DisableClockPulse freezes flags and counters, and isStarting stays set
            // until pulses are enabled again.
            if (M2_1.m2_1.DisableClockPulse == 0)
            {
                if (isStarting)
                {
                    counter1s = Timer1sPeriod;
                    counter2s = Timer2sPeriod;
                    counter5s = Timer5sPeriod;
                    counter10s = Timer10sPeriod;
                    isStarting = false;
                    return;
                }
                Maintain(ref M1_5.m1_5.ClockPulse1s, ref counter1s, Timer1sPeriod, elapsedTime);
                Maintain(ref M1_5.m1_5.ClockPulse2s, ref counter2s, Timer2sPeriod, elapsedTime);
                Maintain(ref M1_5.m1_5.ClockPulse5s, ref counter5s, Timer5sPeriod, elapsedTime);
                Maintain(ref M1_5.m1_5.ClockPulse10s, ref counter10s, Timer10sPeriod, elapsedTime);
            }
        }

        private static void Maintain(ref byte clockPulse, ref uint counterValue, uint period, uint elapsedTime)
        {
            // Signed arithmetic lets the counter overshoot below zero, and adding the period back
            // keeps that overshoot, so late calls don't shift the phase. For example, counter 100
            // and elapsed 300 give -200, the flag toggles, and the counter becomes 499800.
            Int32 newCounter = (Int32)counterValue;
            newCounter -= (Int32)elapsedTime;
            if (newCounter <= 0)
            {
                clockPulse = Toggle(clockPulse);
                newCounter += (int)period;
            }
            counterValue = (uint)newCounter;
        }

        private static byte Toggle(byte value)
        {
            if (value == 0)
                return 1;
            else
                return 0;
        }
    }
}


namespace Eclr.Rennoren
{
	[PlcVisible(false)]
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	public class ElementaryDataTypeAttribute : System.Attribute
	{
		#region constructors
		/// <summary>
		/// With this constructor IsSafety keeps its default of false.
		/// </summary>
		public ElementaryDataTypeAttribute(string dataTypeName)
		{
			Name = dataTypeName;
		}

		public ElementaryDataTypeAttribute(string dataTypeName, bool isSafety)
			: this(dataTypeName)
		{
			IsSafety = isSafety;
		}

		#endregion

		#region properties
		public string Name { get; private set; }
		public bool IsSafety { get; private set; }

		#endregion
	}
}


namespace Eclr.Rennoren
{
	[PlcVisible(false)]
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	public class GenericDataTypeAttribute : System.Attribute
	{
		#region constructors
		public GenericDataTypeAttribute(string dataTypeName, params string[] includeDataTypes)
		{
			Name = dataTypeName;
			DataTypes = includeDataTypes;
			// An explicit null array is replaced by an empty one, so DataTypes is never null after
			// construction.
			if (DataTypes == null)
				DataTypes = new string[] { };
		}

		public GenericDataTypeAttribute(string dataTypeName, bool isSafety, params string[] includeDataTypes) :
			this(dataTypeName, includeDataTypes)
		{ IsSafety = isSafety; }

		#endregion

		#region properties
		public string Name { get; private set; }
		public bool IsSafety { get; private set; }
		public string[] DataTypes { get; private set; }

		#endregion
	}
}
