/*
 * Runs the resource's task scheduling. StartProcess numbers and starts every task in the chain
 * from Task.Anchor, counts the cores in use, marks the state Loaded and hands over to
 * RennorenDomain.Start, which calls Run and then Schedule in a loop. Schedule ages each task's
 * period and watchdog counters by the elapsed microseconds, invokes due tasks and aborts when a
 * watchdog runs out. Exported methods switch between run, stop and halt through the shared state
 * field and the mode flags in M1_1.m1_1, start event tasks, fire system event callbacks, and copy
 * task timers and properties in and out.
 */
using System;
using System.Threading;

using Eclr.Rennoren;
using System.Iec61131Lib;

namespace Eclr.Rennoren
{
    public static partial class Resource
    {
        /// <summary>
        /// Indexed directly by system event number; the extra slot lets ClrOut, the highest
        /// number, itself be a valid index.
        /// </summary>
        internal static Event[] SysEvtLst = new Event[(int)SystemEvents.ClrOut + 1];
        /// <summary>
        /// Multicast delegate built up by AddStartEvent and RemoveStartEvent; Run invokes it only
        /// while the state is Loaded.
        /// </summary>
        private static ThreadStart StartEvent;

        /// <summary>
        /// WatchdogInit copies this value into currentCpuLoadTm.
        /// </summary>
        public static uint Tm2MaxLoadCalc;
        internal static uint LoadCount;
        internal static uint MaxLoadCount=0;
        internal static uint DefaultCycle;
        private static uint cpuLoadCounter;
        /// <summary>
        /// Number of distinct core ids that have at least one task, counted in StartProcess and
        /// never below 1.
        /// </summary>
        private static int cpuCores;
        private static uint[] cpuLoadCounters;
        private static bool[] cpuFlags;
        /// <summary>
        /// Gives tasks ids 1, 2, 3 and so on in chain order; it is never reset, so numbering
        /// continues from the last id.
        /// </summary>
        private static int plcTaskIdCounter;
        private static int currentCpuLoadTm;
        internal static uint MinFreeTick;
        internal static uint MinLdTm;
        internal static uint MaxLoadTm;
        internal static uint fullCycFakt, usedFakt;
        internal static uint LastTime;

        /// <summary>
        /// A ResourceState: Loaded once started but never run, Stopped after a stop or an abort,
        /// Running.
        /// </summary>
        internal static ushort state;
        internal static ushort SchedPeriod;
        internal static byte EsmSupport;

        /// <summary>
        /// Same as the overload below, with a maxStackSize of 0.
        /// </summary>
        internal static unsafe Task CreateTask(
            string threadName, TaskType threadType, ushort priority,
            ThreadStart taskBody, TInfo* pTinfo)
        {
            return CreateTask(threadName, threadType, priority, taskBody, pTinfo, 0);
        }

        /// <summary>
        /// A null taskBody yields null and leaves usedTasks unchanged; every other call adds one to
        /// usedTasks before it builds the Task.
        /// </summary>
        internal static unsafe Task CreateTask(
            string threadName, TaskType threadType, ushort priority,
            ThreadStart taskBody, TInfo* pTinfo, int maxStackSize)
        {
            Task rc = null;
            if (taskBody != null)
            {
                ++M1_1.m1_1.usedTasks;
                Task t = new Task(threadName, threadType, priority, pTinfo, maxStackSize);
                t.Proc = taskBody;
                rc = t;
            }

            return rc;
        }

        /// <summary>
        /// Each call makes a new Event; CallSystemEventCB later finds it by the same event number.
        /// </summary>
        internal static Event SubscribeEvent(string eventName,  ushort sysEvent, ThreadStart eventDelegate)
        {
            Event e = new Event();
            e.Name = eventName;
            e.EventProcess = eventDelegate;
            // Replaces any earlier subscriber for the same event; there is no range check, so a
            // number beyond ClrOut throws.
            SysEvtLst[sysEvent] = e;
            return e;
        }

        /// <summary>
        /// Delegate combination. Removing the last handler makes StartEvent null again, which Run
        /// checks for.
        /// </summary>
        public static void AddStartEvent(ThreadStart startEvent)
        {
            StartEvent += startEvent;
        }

        public static void RemoveStartEvent(ThreadStart startEvent)
        {
            StartEvent -= startEvent;
        }

        public static int GetDCGCounter()
        {
            return RennorenDomain.GetDCGCounter();
        }

        internal static void StartProcess()
        {
            // count amount of cores
            int maxCoreId = 0;
            // maxCoreId starts at 0, so a chain with no tasks still yields arrays of length 1.
            for (Task t = Task.Anchor; t != null; t = t.Next)
            {
                if (t.coreId > maxCoreId)
                    maxCoreId = t.coreId;
            }
            // Core ids index the arrays directly. For example, tasks on cores 0 and 2 give tmp =
            // 3.
            int tmp = maxCoreId + 1;

            // init cores counter data
            cpuLoadCounters = new uint[tmp];
            cpuFlags = new bool[tmp];

            // publishes ProjectSign and IsProjectCompareDataAvailable before the tasks start
            M1_5.projectInfo = new ProjectInfo();

            // start
            for (Task t = Task.Anchor; t != null; t = t.Next)
            {
                // Marks every core id that has a task; the loop below then counts the marks.
                cpuFlags[t.coreId] = true;
                plcTaskIdCounter++;
                t.TaskId = plcTaskIdCounter;
                t.Start();
            }

            // With tasks on cores 0 and 2, flags 0 and 2 are set and cpuCores grows by 2. The
            // flags are cleared as they are counted.
            for (int i = 0; i < cpuFlags.Length; i++)
            {
                if (cpuFlags[i])
                    cpuCores++;

                cpuFlags[i] = false;
            }

            // With no tasks, no flag is set, so cpuCores falls back to 1.
            if (cpuCores == 0)
                cpuCores = 1;

            // Loaded lets Run fire StartEvent once, on this first start only.
            state = (ushort)ResourceState.Loaded;

            // RennorenDomain.Start does not return, so everything the resource needs must be
            // prepared before this call.
            RennorenDomain.Start();
        }

        internal static void StopProcess()
        {
            RennorenDomain.Stop();
        }

        internal static void RestartProcess(ProgramStartMode mode)
        {
            RennorenDomain.Restart((ushort)mode);
        }

        /// <summary>
        /// The state and flags change before the abort is forwarded, so Schedule returns early on
        /// every pass after this. The event number is narrowed to ushort.
        /// </summary>
        private static void AbortProcess(int ev)
        {
            state = (ushort)ResourceState.Stopped;
            M1_1.m1_1.modeRUN = 0;
            M1_1.m1_1.modeSTOP = 1;
            
            RennorenDomain.Abort((ushort)ev);
        }

        //end-threads should not generate unknown errors
        [Export]
        [SkipLocalRoot]
        static private void TerminateTasks()
        {
            //forward to native tasks (ServiceManager or user tasks)
            for (Task t = Task.Anchor; t != null; t = t.Next)
                t.TerminateRequest();
        }

        /// <summary>
        /// Always returns 0 when the state is not Running, even if tasks still report Active, for
        /// example after Stop.
        /// </summary>
        [Export]
        [SkipLocalRoot]
        static private int GetActiveTasksAmount()
        {

            int active = 0;

            if (state == (ushort)ResourceState.Running)
                for (Task t = Task.Anchor; t != null; t = t.Next)
                    if (t.Active)
                        active++;

            return active;
        }

        /// <summary>
        /// Resets the load counters and refills each task's watchdogRemain with its full Watchdog
        /// value, so countdowns in Schedule start fresh.
        /// </summary>
        [Export]
        [SkipLocalRoot]
        static private void WatchdogInit()
        {
            LoadCount = 0;
            DefaultCycle = 0;
            cpuLoadCounter = 0;
            currentCpuLoadTm = (int)Tm2MaxLoadCalc;

            for (Task t = Task.Anchor; t != null; t = t.Next)
                t.watchdogRemain = (int)t.Watchdog;
        }

        /// <summary>
        /// Stopped makes Schedule skip every task. Because this stops ClockPulse, a later Run
        /// restarts the clock but does not fire StartEvent again. Tasks themselves are not told.
        /// </summary>
        [Export]
        static void Stop()
        {
            state = (ushort)ResourceState.Stopped;

            M1_1.m1_1.modeRUN = 0;
            M1_1.m1_1.modeSTOP = 1;
            M1_1.m1_1.modeHALT = 0;
            LoadCount = 0;
            DefaultCycle = 0;
            ClockPulse.Stop();
        }

        /// <summary>
        /// Halt clears modeRUN but leaves the state Running. Schedule therefore idles, while Run
        /// neither restarts ClockPulse nor fires StartEvent, and the Running property stays true.
        /// Each task is then halted.
        /// </summary>
        [Export]
        [SkipLocalRoot]
        static void Halt()
        {
            M1_1.m1_1.modeRUN = 0;
            M1_1.m1_1.modeSTOP = 0;
            M1_1.m1_1.modeHALT = 1;
            LoadCount = 0;
            DefaultCycle = 0;
            //forward to native tasks (ServiceManager or user tasks)
            for (Task t = Task.Anchor; t != null; t = t.Next)
                t.Halt();
        }

        [Export]
        internal static void Run()
        {
            //call start event (initialization) only on the first start, not when changing from stop to run
            if (StartEvent != null && state == (ushort)ResourceState.Loaded)
                StartEvent();

            // The clock starts only on a transition from Loaded or Stopped, so a repeated Run while
            // running does not start it twice.
            if (state == (ushort)ResourceState.Stopped || state == (ushort)ResourceState.Loaded)
                ClockPulse.Start();

            // Reset to now, so the first Schedule pass after Run does not count the stopped or
            // halted time as elapsed.
            LastTime = Environment.GetMicroTickCount();
            LoadCount = 0;
            DefaultCycle = 0;
            M1_1.m1_1.modeRUN = 1;
            M1_1.m1_1.modeSTOP = 0;
            M1_1.m1_1.modeHALT = 0;

            // State becomes Running last; AnnounceService still runs callbacks directly until then.
            state = (ushort)ResourceState.Running;
        }

        /// <summary>
        /// One pass of the scheduler loop: the time since the last pass moves the clock pulses,
        /// starts the tasks that are due and counts the watchdogs of the active ones down.
        /// </summary>
        internal static void Schedule()
        {
            uint now = Environment.GetMicroTickCount();
            // Unsigned subtraction stays right across a wrap of the microsecond counter.
            uint elapsed = now - LastTime;
            // LastTime is updated before the state check, so passes skipped while stopped or
            // halted never add up into one large elapsed value.
            LastTime = now;

            // Stop sets Stopped, and Halt clears modeRUN but leaves Running.
            if (state != (ushort)ResourceState.Running || M1_1.m1_1.modeRUN == 0)
                return;

            ClockPulse.Maintain(elapsed);
            for (Task t = Task.Anchor; t != null; t = t.Next)
            {
                // Every task's periodRemain counts down whether or not it is active. For example,
                // 300 left and a pass of 1000 µs gives -700, so an inactive task is invoked in
                // this pass.
                t.periodRemain -= (int)elapsed;
                if (t.Active)
                {
                    t.watchdogRemain -= (int)elapsed;
                    // The first task whose watchdog reaches 0 or below ends the pass. For example,
                    // 500 left minus 600 elapsed gives -100, which leads to WatchdogElapsed and an
                    // abort with WatchDogExceeded. Tasks later in the chain are not aged in this
                    // pass.
                    if (t.watchdogRemain <= 0)
                    {
                        t.WatchdogElapsed();
                        AbortProcess((int)SystemEvents.WatchDogExceeded);
                        return;
                    }
                }
                else if (t.periodRemain <= 0)
                {
                    // Only a task that is inactive and whose period is used up gets invoked; an
                    // active task is never started again here.
                    t.Invoke();
                }
            }
        }

        /// <summary>
        /// Reads the same microsecond clock that Schedule uses.
        /// </summary>
        public static uint GetTimeStamp()
        {
            return Environment.GetMicroTickCount();
        }

        public static void RaiseTaskEvent(ushort eventId)
        {
            BeginInvokeTaskEvent(eventId);
        }

        [Export]
        [SkipLocalRoot]
        public static void BeginInvokeTaskEvent(ushort eventId)
        {
            Task t = GetTaskEvent(eventId);
            if (t != null)
            {
                if (t.AreEnd != null)
                    t.AreEnd.Reset();

                t.startRequested = true;
                t.tActivated = Environment.GetMicroTickCount();
                t.Invoke();
            }
        }

        [Export]
        [SkipLocalRoot]
        public static void EndInvokeTaskEvent(ushort eventId)
        {
            Task t = GetTaskEvent(eventId);
            if (t != null)
            {
                if (t.AreEnd != null)
                    t.AreEnd.WaitOne();
                else
                {
                    while (t.Active)
                        Thread.Sleep(1);
                }
            }
        }

        [Export]
        [SkipLocalRoot]
        public static void ProcessTaskEvent(ushort eventId)
        {
            Task t = GetTaskEvent(eventId);
            if (t != null)
            {
                t.startRequested = true;
                t.watchdogRemain = (int)t.Watchdog;
                t.periodRemain = (int)t.Period;
                t.tActivated = Environment.GetMicroTickCount();
                t.Process();
            }
        }

        [Export]
        [SkipLocalRoot]
        public static void ProcessTaskEvent2(ushort eventId, int flags)
        {
            uint tStart = Environment.GetMicroTickCount();
            Task t = GetTaskEvent(eventId);
            if (t != null)
            {
                // start duration measurement
                if ((flags & (int)EventTaskProcessFlags.StartCycle) != 0)
                    t.iterativeDuration = 0;

                t.startRequested = true;
                t.watchdogRemain = (int)t.Watchdog;
                t.periodRemain = (int)t.Period;

                // input processing enabled
                if ((flags & (int)EventTaskProcessFlags.ProcessIn) != 0 && t.ProcIn != null)
                    t.ProcIn();

                // task body enabled
                if ((flags & (int)EventTaskProcessFlags.ProcessTask) != 0)
                    t.Proc();

                // output processing enabled
                if ((flags & (int)EventTaskProcessFlags.ProcessOut) != 0 && t.ProcOut != null)
                    t.ProcOut();

                // Durations add across calls, e.g. runs of 120 and 80 us between a StartCycle and an
                // EndCycle call give 200.
                t.iterativeDuration += (Environment.GetMicroTickCount() - tStart);

                // stop duration measurement
                if ((flags & (int)EventTaskProcessFlags.EndCycle) != 0)
                    t.SetDuration(t.iterativeDuration);
            }
        }

        [Export]
        [SkipLocalRoot]
        internal static Task GetTaskEvent(ushort eventId)
        {
            for (Task t = Task.Anchor; t != null; t = t.Next)
            {
                if (t.Type == TaskType.TaskEvent && t.EventId == eventId)
                    return t;
            }

            return null;
        }

        [Export]
        [SkipLocalRoot]
        static private void CallSystemEventCB(ushort sysEvent)
        {
            if (sysEvent < SysEvtLst.Length)
            {
                Event e = SysEvtLst[sysEvent];
                if (e != null)
                    e.Invoke();
            }
        }

        [Export]
        [SkipLocalRoot]
        static unsafe private int GetTaskTimerRegister(int* values, int amount)
        {
            int entry = 0;
            for (Task t = Task.Anchor; (t != null && entry < amount); entry++, t = t.Next)
                values[entry] = t.periodRemain;

            return entry;
        }

        [Export]
        [SkipLocalRoot]
        static unsafe private int SetTaskTimerRegister(int* values, int amount)
        {
            int entry = 0;
            for (Task t = Task.Anchor; (t != null && entry < amount); entry++, t = t.Next)
                t.periodRemain = values[entry];

            return entry;
        }

        [Export]
        [SkipLocalRoot]
        static private bool GetStaticTaskProperties(object thread, ref StaticTaskProperties taskProperties)
        {
            bool rc = false;
            for (Task t = Task.Anchor; t != null; t = t.Next)
            {
                if (t.Thread == thread)
                {
                    t.GetProperties(ref taskProperties);
                    rc = true;
                    break;
                }
            }

            return rc;
        }

        [Export]
        static private bool GetStaticTaskProperties2(object plcTask,
            ref StaticTaskProperties taskProperties)
        {
            ((Task)plcTask).GetProperties(ref taskProperties);

            return true;
        }  
        //Call From the IEC-Mappings 
        public static int GetStaticTaskProperties(StaticTaskProperties[] taskProperties)
        {
            int entry = 0;
            int maxEntries = taskProperties.Length;
            for (Task t = Task.Anchor; (t != null && entry < maxEntries); entry++, t = t.Next)
                t.GetProperties(ref taskProperties[entry]);

            return entry;
        }

        /// <summary>
        /// Halt does not leave the Running state, so this stays true while halted.
        /// </summary>
        public static bool Running
        {
            get
            {
                return (state == (ushort)ResourceState.Running);
            }
        }

        public static Type GetGlobalRootType()
        {
            // The type is looked up by the fixed name string ProConOS_eCLR.ResGlobalVars.
            nuint rtfHndl = Eclr.TypeInfo.GetTypeAnsi("ProConOS_eCLR.ResGlobalVars");
            return Eclr.TypeInfo.GetTypeFromHandle(rtfHndl);
        }

        public static Type GetProgramTaskRootType()
        {
            nuint rtfHndl = Eclr.TypeInfo.GetMainEntryType();
            return Eclr.TypeInfo.GetTypeFromHandle(rtfHndl);
        }

        /// <summary>
        /// Matches either attribute name; the index found is not used. The two checks below follow
        /// the same pattern.
        /// </summary>
        public static bool FieldIsIECTask(nuint rtfHndl)
        {
            int index;

            if (FieldInfo.HasAttributeAnsi(rtfHndl, "TASK", out index))
                return true;

            if (FieldInfo.HasAttributeAnsi(rtfHndl, "TaskAttribute", out index))
                return true;

            return false;
        }

        public static bool FieldIsIECProgram(nuint rtfHndl)
        {
            int index;

            if (FieldInfo.HasAttributeAnsi(rtfHndl, "PROGRAM", out index))
                return true;

            if (FieldInfo.HasAttributeAnsi(rtfHndl, "ProgramInstanceAttribute", out index))
                return true;

            return false;
        }

        public static bool FieldIsIECFunctionBlock(nuint rtfHndl)
        {
            int index;

            if (FieldInfo.HasAttributeAnsi(rtfHndl, "FUNCTION_BLOCK", out index))
                return true;

            if (FieldInfo.HasAttributeAnsi(rtfHndl, "FunctionBlockInstanceAttribute", out index))
                return true;

            return false;
        }
    }
}
