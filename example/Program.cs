using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using CalraZo;
using Eclr.Rennoren;

namespace Example
{
    /// <summary>
    /// Plays the controller's firmware and the compiled IEC program: creates the task that runs
    /// the function block, starts the resource, watches it, then stops it through the exports.
    /// </summary>
    static unsafe class Program
    {
        static int Main(string[] args)
        {
            int seconds = args.Length > 0 ? int.Parse(args[0]) : 3;

            // the compiled program: the FB, its task and its start event
            JalleRixBasicLANVOZO_FB_GetSysTickV01 fb = new JalleRixBasicLANVOZO_FB_GetSysTickV01();
            TInfo* info = (TInfo*)NativeMemory.AllocZeroed((nuint)sizeof(TInfo));
            Task task = Resource.CreateTask("GetSysTick", TaskType.Cyclic, 2, fb.__Process, info);
            task.SetTaskPeriod(10000);
            Resource.AddStartEvent(fb.__Init);

            Thread resource = new Thread(Resource.StartProcess);
            resource.IsBackground = true;
            resource.Start();

            for (int i = 1; i <= seconds; i++)
            {
                Thread.Sleep(1000);
                Console.WriteLine("{0} s: PlcSysTickCntMilliseconds={1} DifferenceMilliseconds={2} DifferenceMicroseconds={3} OverflowValue={4} CntOverflow1={5} CntOverflow2={6}",
                    i, fb.OUT_LUDI_PlcSysTickCntMilliseconds, fb.OUT_LUDI_DifferenceMilliseconds, fb.OUT_LUDI_DifferenceMicroseconds,
                    fb.OUT_LUDI_OverflowValue, fb.OUT_LUDI_CntOverflow1, fb.OUT_LUDI_CntOverflow2);
                Console.WriteLine("     ClockPulse1s={0} duration us cur/min/max={1}/{2}/{3} delay us cur/min/max={4}/{5}/{6}",
                    M1_5.m1_5.ClockPulse1s, info->usCurDur, info->usMinDur, info->usMaxDur, info->usCurDel, info->usMinDel, info->usMaxDel);
            }

            // the firmware's exports, reached by name
            CallExport("Stop");
            CallExport("TerminateTasks");
            Console.WriteLine("modeRUN={0} modeSTOP={1} modeHALT={2}", M1_1.m1_1.modeRUN, M1_1.m1_1.modeSTOP, M1_1.m1_1.modeHALT);
            return 0;
        }

        static void CallExport(string name)
        {
            typeof(Resource).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }
    }
}
