/*
 * Each Task object is one schedulable unit of PLC code. Every constructed task is linked into a
 * static singly linked list headed by Anchor, kept in descending Prio order. Invoke either wakes
 * the task's own thread, which loops in taskBody and calls Process, or runs Process directly on
 * the caller. Process runs the IO-in, begin, body, end and IO-out delegates in that order. It
 * records scheduler delay, run duration and stack use into the shared TInfo record behind pTinfo.
 * The default task also derives its next period from its measured duration.
 */
using System.Threading;
using System.Iec61131Lib;

namespace Eclr.Rennoren
{
    internal unsafe class Task : DcgNonGeneric
    {
        /// <summary>
        /// Forms the list started at Anchor; insertTask keeps it sorted from highest to lowest
        /// Prio.
        /// </summary>
        public Task Next;
        public string Name;
        /// <summary>
        /// Fixed-layout statistics record held outside this object; every write to it is guarded by
        /// a null check.
        /// </summary>
        public TInfo *pTinfo;
        public Thread Thread;
        public ThreadStart ProcIn;
        public ThreadStart Proc;
        public ThreadStart ProcOut;
        public ThreadStart ProcBeg;
        public ThreadStart ProcEnd;
        /// <summary>
        /// Both events exist only when the task has its own thread; a null AreBegin is how Invoke
        /// and TerminateRequest tell the inline mode apart.
        /// </summary>
        public AutoResetEvent AreBegin;
        public AutoResetEvent AreEnd;
        public int TaskId;
        public uint Period;
        public uint Watchdog;
        /// <summary>
        /// Signed countdowns reloaded from Watchdog and Period on each Invoke.
        /// </summary>
        public int watchdogRemain;
        public int periodRemain;
        /// <summary>
        /// Microsecond tick at Invoke; Process subtracts it from its own start tick to get the
        /// scheduler delay.
        /// </summary>
        internal uint tActivated;
        internal uint iterativeDuration;
        public TaskType Type;
        public ushort EventId;
        public ushort Prio;
        public ushort coreId;
        public bool Active;
        /// <summary>
        /// For event tasks, Process runs the body only when this is set, and clears it so each
        /// request runs once.
        /// </summary>
        public bool startRequested;
        public bool haltRequested;
        public bool abortRequested;
        public static Task Anchor;

        public Task(string tName, TaskType tType, ushort tPrio, TInfo *tInfo, int maxStack)
        {
            Proc = emptyBody;
            Name = tName;
            Type = tType;
            Prio = tPrio;
            pTinfo = tInfo;
            // int.MaxValue, the largest value the cast to int in watchdogRemain keeps positive.
            Watchdog = 0x7fffffff;                   // ca. 36 Minuten als Default
            watchdogRemain = (int)Watchdog;

            if (Type == TaskType.TaskEvent)
            {
                Period = 0x7fffffff;                 // ca. 36 Minuten als Default
                periodRemain = (int)Period;
            }

            // Cyclic and default tasks keep Period at 0 here; SetTaskPeriod or the default-task
            // branch of Process sets it later.
            if (Type == TaskType.ServiceTask)
            {
                Period = 100000;                     // 100 ms Default
                periodRemain = (int)Period;
            }

            // A dedicated thread is only created when threading is available and ESM support is
            // off; otherwise AreBegin stays null and the task runs inline.
            if (Environment.IsThreading() && Resource.EsmSupport == 0)
            {
                AreBegin = new AutoResetEvent(false);
                AreEnd = new AutoResetEvent(false);
                Thread = new Thread(taskBody, maxStack);
                Thread.Priority = (ThreadPriority)Prio;
                Thread.Name = tName;
            }
            if (pTinfo != null)
            {
                pTinfo->NameStr.maximumLength = 35;
                pTinfo->NameStr.Init(Name);
                pTinfo->Prio = Prio;
                pTinfo->usCurDel = 0;
                // Minimums start at the type's maximum so the first measurement always replaces
                // them.
                pTinfo->usMinDel = 0xffffffff;
                pTinfo->usMaxDel = 0;
                pTinfo->msCurDel = 0;
                pTinfo->msMinDel = 0xffff;
                pTinfo->msMaxDel = 0;
                pTinfo->usCurDur = 0;
                pTinfo->usMinDur = 0xffffffff;
                pTinfo->usMaxDur = 0;
                pTinfo->msCurDur = 0;
                pTinfo->msMinDur = 0xffff;
                pTinfo->msMaxDur = 0;
            }
            insertTask(this);
        }

        public void AddProcIO(ThreadStart taskIn, ThreadStart taskOut) {
            ProcIn = taskIn;
            ProcOut = taskOut;
        }

        /// <summary>
        /// Counters and the activation tick are reset before the body is started, so the delay
        /// measured in Process covers the time from this call.
        /// </summary>
        public void Invoke()
        {
            Active = true;
            watchdogRemain = (int)Watchdog;
            periodRemain = (int)Period;
            tActivated = Environment.GetMicroTickCount();
            if (AreBegin != null)
            {
                AreBegin.Set();
            }
            else
            {
                RennorenDomain.ProcessBegin(this);
                Process();
            }
        }

        public void Process()
        {
            uint tBegin = Environment.GetMicroTickCount();
            haltRequested = false;            
            // An event task invoked without a pending start request just clears Active and leaves.
            if (Type == TaskType.TaskEvent)
            {
                if (!startRequested)
                {
                    Active = false;
                    return;
                }
                startRequested = false;
            }
            if (pTinfo != null && Resource.EsmSupport == 0)
            {
                // Unsigned subtraction keeps the difference correct across a wrap of the tick
                // counter, as long as the real gap is below 2^32 microseconds.
                uint usCurSchedulerDelayTime = tBegin - tActivated;
                if (usCurSchedulerDelayTime < pTinfo->usMinDel)
                {
                    pTinfo->usMinDel = usCurSchedulerDelayTime;
                }
                if (usCurSchedulerDelayTime > pTinfo->usMaxDel)
                {
                    pTinfo->usMaxDel = usCurSchedulerDelayTime;
                }
                pTinfo->usCurDel = usCurSchedulerDelayTime;
                // The millisecond copies are only refreshed while DisMsCalc is 0; otherwise they
                // keep their last values.
                if (M2_1.m2_1.DisMsCalc == 0)
                {
                    pTinfo->msMinDel = (ushort)(pTinfo->usMinDel / 1000);
                    pTinfo->msMaxDel = (ushort)(pTinfo->usMaxDel / 1000);
                    pTinfo->msCurDel = (ushort)(pTinfo->usCurDel / 1000);
                }
            }

            // The order of steps is fixed: inputs, begin handlers, body, end handlers, outputs.
            if (ProcIn != null)
            {
                ProcIn();
            }
            if (ProcBeg != null)
            {
                ProcBeg();
            }

            Proc();

            if (ProcEnd != null)
            {
                ProcEnd();
            }
            if (ProcOut != null)
            {
                ProcOut();
            }

            uint duration = Environment.GetMicroTickCount() - tBegin;
            SetDuration(duration);
            // With no own thread, stack use is queried with id 0.
            if (pTinfo != null && M2_1.m2_1.EnableStackCalc == 1)
            {
                if (Thread != null)
                {
                    pTinfo->maxStack = (ushort)Helper.GetStackConsumption(Thread.ManagedThreadId);
                }
                else
                {
                    pTinfo->maxStack = (ushort)Helper.GetStackConsumption(0);
                }
            }
            if (Type == TaskType.DefaultTask)
            {
                // The rest time scales the duration by the ratio of free to used load, e.g. with
                // fullCycFakt 100, usedFakt 80 and 8000 us duration, tRest = 8000 * 20 / 80 = 2000
                // us, so Period becomes 10000 us unless MinFreeTick is larger.
                uint tRest = duration * (Resource.fullCycFakt - Resource.usedFakt) / Resource.usedFakt;
                if (tRest < Resource.MinFreeTick)
                {
                    tRest = Resource.MinFreeTick;
                }
                periodRemain = (int)tRest;
                Period = duration + tRest;
                Resource.DefaultCycle = Period;
                // A Halt call made during this run overrides the computed values with 1.
                if (haltRequested)
                {
                    periodRemain = 1;
                    Period = 1;
                }
            }
            // Signalled at the end of a threaded run; the early return for an unrequested event
            // task does not reach it.
            if (AreEnd != null)
            {
                AreEnd.Set();
            }
            Active = false;
        }

        public void Start()
        {
            if (Thread != null)
            {
                Thread.Start();
            }
        }

        /// <summary>
        /// abortRequested must be set before AreBegin is signalled so that taskBody sees it on
        /// waking and leaves its loop; inline tasks have nothing to end.
        /// </summary>
        public void TerminateRequest()
        {
            if (AreBegin != null)
            {
                abortRequested = true;
                AreBegin.Set();
            }
        }

        /// <summary>
        /// Process clears haltRequested at its start, so only a Halt during the current run reaches
        /// the default-task check.
        /// </summary>
        public void Halt()
        {
            watchdogRemain = (int)Watchdog;
            haltRequested = true;
        }

        public void SetWatchdog(uint wdTimeMicroSeconds)
        {
            // Passing 0 keeps the current watchdog but still reloads the countdown and republishes
            // the value.
            if (wdTimeMicroSeconds != 0)
            {
                Watchdog = wdTimeMicroSeconds;
            }
            watchdogRemain = (int)Watchdog;
            if (pTinfo != null)
            {
                pTinfo->msWd = (ushort)(Watchdog / 1000);
                pTinfo->usWd = Watchdog;
            }
        }

        public void SetTaskPeriod(uint tPeriodMicroSeconds)
        {
            Period = tPeriodMicroSeconds;
            if (pTinfo != null)
            {
                pTinfo->msPeriod = (ushort)(Period / 1000);
                pTinfo->usPeriod = Period;
            }
        }

        public void SetEventTaskIdentifier(ushort eventTaskId)
        {
            EventId = eventTaskId;
        }

        public bool SetCPUAffinity(int _coreId)
        {
            // Only tasks with their own thread can be pinned; a negative core id returns false.
            if (Thread != null && _coreId >= 0)
            {
                // Core ids wrap at 64, e.g. 65 selects core 1.
                coreId = (ushort)(_coreId % 64);
                return Environment.SetCPUAffinity(Thread, coreId);
            }
            return false;
        }

        public void AddTaskEvent(ThreadStart taskBeg, ThreadStart taskEnd)
        {
            // Delegate.Combine with a null list yields the other delegate, so handlers from
            // several callers chain and run in the order added.
            ProcBeg = (ThreadStart)System.Delegate.Combine(ProcBeg, taskBeg);
            ProcEnd = (ThreadStart)System.Delegate.Combine(ProcEnd, taskEnd);
        }

        public void RemoveTaskEvent(ThreadStart taskBeg, ThreadStart taskEnd)
        {
            ProcBeg = (ThreadStart)System.Delegate.Remove(ProcBeg, taskBeg);
            ProcEnd = (ThreadStart)System.Delegate.Remove(ProcEnd, taskEnd);
        }

        static void emptyBody()
        {
        }

        /// <summary>
        /// Thread loop: it blocks until Invoke or TerminateRequest signals AreBegin, then either
        /// exits or runs one cycle.
        /// </summary>
        void taskBody()
        {
            while (true)
            {
                AreBegin.WaitOne();
                if (abortRequested)
                {
                    break;
                }
                Process();
            }
        }

        /// <summary>
        /// The walk passes every task with equal or higher Prio, so equal priorities keep insertion
        /// order; e.g. inserting Prio 4 into 5,3 links it between them, and inserting Prio 6 or
        /// into an empty list makes it the new Anchor.
        /// </summary>
        static void insertTask(Task task)
        {
            Task t = Anchor;
            Task last = t;
            while (t != null)
            {
                if (task.Prio > t.Prio)
                {
                    break;
                }
                last = t;
                t = t.Next;
            }
            task.Next = t;
            if (t == Anchor)
            {
                Anchor = task;
            }
            else
            {
                last.Next = task;
            }
        }

        public static void printTaskList() {
            Task t = Anchor;
            while (t != null) {
                t = t.Next;
            }
        }
        
        /// <summary>
        /// Takes over runtime state from another Task: handlers, countdowns, pending start,
        /// iterative duration and min/max statistics, but not the current values, body delegate or
        /// thread; a non-Task argument makes the cast throw.
        /// </summary>
        [SkipLocalRoot]
        public override unsafe void Change(object o) {
            Task t2 = (Task)o;
            ProcBeg = t2.ProcBeg;
            ProcEnd = t2.ProcEnd;
            periodRemain = t2.periodRemain;
            watchdogRemain = t2.watchdogRemain;
            startRequested = t2.startRequested;
            iterativeDuration = t2.iterativeDuration;
            if (pTinfo != null && t2.pTinfo != null) {
                pTinfo->usMinDel = t2.pTinfo->usMinDel;
                pTinfo->usMaxDel = t2.pTinfo->usMaxDel;
                pTinfo->usMinDur = t2.pTinfo->usMinDur;
                pTinfo->usMaxDur = t2.pTinfo->usMaxDur;
            }
        }

        /// <summary>
        /// Logs a watchdog error carrying the task name as an IEC string, with a length of its
        /// current length plus one.
        /// </summary>
        public void WatchdogElapsed()
        {
            IecString80 tn = new IecString80(Name);
            ErrorLog.SetError((ushort)ErrorCodes.ErrorQualifier, (ushort)ErrorCodes.WatchdogErrorIdentifier, RennorenDomain.GetHandle(), 
                              (ushort)ExceptionCodes.PlcWatchDogExceeded, tn.s.GetIecString(), (ushort)(tn.s.currentLength + 1));
        }

        internal void SetDuration(uint duration)
        {
            if (pTinfo != null)
            {
                if (duration < pTinfo->usMinDur)
                {
                    pTinfo->usMinDur = duration;
                }
                if (duration > pTinfo->usMaxDur)
                {
                    pTinfo->usMaxDur = duration;
                }
                pTinfo->usCurDur = duration;

                if (M2_1.m2_1.DisMsCalc == 0)
                {
                    pTinfo->msMinDur = (ushort)(pTinfo->usMinDur / 1000);
                    pTinfo->msMaxDur = (ushort)(pTinfo->usMaxDur / 1000);
                    pTinfo->msCurDur = (ushort)(pTinfo->usCurDur / 1000);
                }
            }
        }

        /// <summary>
        /// With task threads, the match is by thread; without them (no threading, or ESM support),
        /// the first Active task in priority order is returned.
        /// </summary>
        public static Task GetCurrentTask() {
            if (Environment.IsThreading() && Resource.EsmSupport == 0)
            {
                Thread curThread = Thread.CurrentThread;
                for (Task t = Anchor; t != null; t = t.Next)
                {
                    if (t.Thread == curThread)
                    {
                        return t;
                    }
                }
            }
            else
            {
                for (Task t = Anchor; t != null; t = t.Next)
                {
                    if (t.Active)
                    {
                        return t;
                    }
                }
            }
            // Reached when no task owns the calling thread or, without task threads, when no task
            // is Active.
            return null;
        }

        public void GetProperties(ref StaticTaskProperties taskProperties)
        {
            taskProperties.Name = Name;
            taskProperties.Watchdog = Watchdog;
            taskProperties.TaskId = TaskId;
            taskProperties.EventId = EventId;
            taskProperties.Prio = Prio;
            // Only the flag for this task's type is set and Period only for cyclic tasks, so other
            // fields keep whatever the caller's struct held.
            switch (Type)
            {
                case TaskType.Cyclic:
                    taskProperties.IsCyclic = true;
                    taskProperties.Period = Period;
                    break;

                case TaskType.DefaultTask:
                    taskProperties.IsDefault = true;
                    break;

                case TaskType.TaskEvent:
                    taskProperties.IsEvent = true;
                    break;

                case TaskType.ServiceTask:
                    taskProperties.IsService = true;
                    break;
            }
        }
    }
}
