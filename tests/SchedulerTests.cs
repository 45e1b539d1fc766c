/*
 * Tests of the task scheduler, driven one step at a time. The constructor resets the shared static
 * state. Pass sets LastTime so that one Schedule call sees a chosen number of microseconds elapse,
 * and WaitIdle waits until a task's Active flag drops. Tasks come from Resource.CreateTask with
 * TInfo statistics blocks in native memory, and StartResource starts them before any Pass. Exports
 * are reached by reflection on Resource's non-public static methods. Dispose terminates the task
 * threads, joins them and frees the TInfo blocks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Eclr.Rennoren;
using Xunit;

namespace Eclr.Tests
{
    /// <summary>
    /// Plays the firmware: creates tasks, calls Run, one Schedule pass at a time, and the exports.
    /// </summary>
    public unsafe class SchedulerTests : IDisposable
    {
        /// <summary>
        /// Holds the TInfo blocks, which are freed in Dispose only after the threads have been
        /// joined.
        /// </summary>
        readonly List<IntPtr> blocks = new List<IntPtr>();

        /// <summary>
        /// The scheduler keeps its state in statics, so each test starts with the task list, the
        /// state, the ESM flag and the shared memory structs cleared.
        /// </summary>
        public SchedulerTests()
        {
            Task.Anchor = null;
            Resource.state = 0;
            Resource.EsmSupport = 0;
            M2_1.m2_1 = default(Sys2Mem2);
            M1_1.m1_1 = default(SysMem1);
            M1_5.m1_5 = default(SysMem5);
        }

        public void Dispose()
        {
            // TerminateTasks runs before the joins so the threads can end. Threads that never
            // started are skipped, because joining an unstarted thread throws.
            Export("TerminateTasks");
            for (Task t = Task.Anchor; t != null; t = t.Next)
                if (t.Thread != null && t.Thread.ThreadState != ThreadState.Unstarted)
                    t.Thread.Join(5000);
            foreach (IntPtr block in blocks)
                NativeMemory.Free((void*)block);
        }

        TInfo* NewTInfo()
        {
            // The block is zeroed, so every statistic starts at 0.
            TInfo* info = (TInfo*)NativeMemory.AllocZeroed((nuint)sizeof(TInfo));
            blocks.Add((IntPtr)info);
            return info;
        }

        static object Export(string name, params object[] args)
        {
            // Reflection writes out arguments back into the args array, which is how the tests
            // read the filled StaticTaskProperties.
            return typeof(Resource).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        /// <summary>
        /// One scheduler pass that sees the given microseconds elapse since the last one.
        /// </summary>
        static void Pass(uint microseconds)
        {
            // The uint subtraction wraps like the counter, so a pass taken just after the counter
            // wraps still sees the given span.
            Resource.LastTime = Environment.GetMicroTickCount() - microseconds;
            Resource.Schedule();
        }

        static void WaitIdle(Task t)
        {
            // Waits up to five seconds for Active to drop, and fails the test if it does not.
            Assert.True(SpinWait.SpinUntil(() => !t.Active, 5000));
        }

        static void StartResource(params Task[] tasks)
        {
            foreach (Task t in tasks)
                t.Start();
            // Each task is started before state is set and Run is called; every test uses this
            // same order.
            Resource.state = 1;
            Resource.Run();
        }

        [Fact]
        public void CyclicTaskRunsAtItsPeriodPausesOnStopAndHaltAndTheStartEventFiresOnce()
        {
            TInfo* info = NewTInfo();
            int runs = 0, starts = 0;
            // The 2 ms sleep gives the measured duration a lower bound.
            Task t = Resource.CreateTask("Cyclic", TaskType.Cyclic, 2, () => { runs++; Thread.Sleep(2); }, info);
            t.SetTaskPeriod(5000);
            ThreadStart start = () => starts++;
            Resource.AddStartEvent(start);
            StartResource(t);
            // Run fires the start event exactly once.
            Assert.Equal(1, starts);
            Assert.Equal(5000u, info->usPeriod);

            // The first pass makes the task due at once. Another 1000 us leaves it 4000 short of
            // its 5000 us period, and 4000 more reach the period.
            Pass(0);
            WaitIdle(t);
            Assert.Equal(1, runs);
            Pass(1000);
            WaitIdle(t);
            Assert.Equal(1, runs);
            Pass(4000);
            WaitIdle(t);
            Assert.Equal(2, runs);
            // The 2 ms sleep means a duration of at least 2000 us.
            Assert.InRange(info->usMaxDur, 2000u, 1000000u);
            Assert.InRange(info->usMinDel, 0u, info->usMaxDel);
            Assert.Equal("Cyclic", info->NameStr.ToString());

            // After Halt, a pass runs nothing until Run resumes the task. Stop behaves the same
            // way further down, and the start event does not fire again.
            Export("Halt");
            Pass(10000);
            WaitIdle(t);
            Assert.Equal(2, runs);
            Resource.Run();
            Pass(10000);
            WaitIdle(t);
            Assert.Equal(3, runs);

            Export("Stop");
            Pass(10000);
            WaitIdle(t);
            Assert.Equal(3, runs);
            Resource.Run();
            Pass(10000);
            WaitIdle(t);
            Assert.Equal(4, runs);
            Assert.Equal(1, starts);
            Resource.RemoveStartEvent(start);
        }

        [Fact]
        public void TaskOverrunningItsWatchdogIsLoggedAndStopsTheResource()
        {
            TInfo* info = NewTInfo();
            ManualResetEvent release = new ManualResetEvent(false);
            Task t = Resource.CreateTask("Slow", TaskType.Cyclic, 2, () => release.WaitOne(), info);
            // A watchdog of zero leaves the earlier 20000 us in place. The value appears as 20000
            // in microseconds and 20 in milliseconds.
            t.SetWatchdog(20000);
            t.SetWatchdog(0);
            Assert.Equal(20000u, info->usWd);
            Assert.Equal(20, info->msWd);
            StartResource(t);

            // The body blocks on release, so this pass starts a cycle that does not end. 5000 us
            // later the state is 3, and after 15000 more the 20000 us watchdog has run out and the
            // overrun is logged with the task name.
            Pass(0);
            using (ErrorCapture err = new ErrorCapture())
            {
                Pass(5000);
                Assert.Equal(3, Resource.state);
                Pass(15000);
                Assert.Contains("qualifier 0x8000 identifier 0x0001 handle 0 code 0x0101 message Slow" + System.Environment.NewLine, err.Text);
            }
            // After the overrun the state is 2 with modeSTOP set. Releasing the body lets the
            // thread finish its cycle before Dispose.
            Assert.Equal(2, Resource.state);
            Assert.Equal(1, M1_1.m1_1.modeSTOP);
            Assert.Equal(0, M1_1.m1_1.modeRUN);
            release.Set();
            WaitIdle(t);
        }

        [Fact]
        public void ClockPulsesLoadThenToggleCarryTheOvershootFreezeAndClear()
        {
            ClockPulse.Start();
            // The first Maintain after Start loads the pulses high. 400000 and 150000 then add up
            // to 550000 us, past the 500000 us half period, so the 1 s pulse falls and 50000 us
            // carry over. 449999 more reach 499999, and 1 more raises the pulse again.
            ClockPulse.Maintain(123456);
            Assert.Equal(1, M1_5.m1_5.ClockPulse1s);
            ClockPulse.Maintain(400000);
            Assert.Equal(1, M1_5.m1_5.ClockPulse1s);
            ClockPulse.Maintain(150000);
            Assert.Equal(0, M1_5.m1_5.ClockPulse1s);
            ClockPulse.Maintain(449999);
            Assert.Equal(0, M1_5.m1_5.ClockPulse1s);
            ClockPulse.Maintain(1);
            Assert.Equal(1, M1_5.m1_5.ClockPulse1s);
            Assert.Equal(0, M1_5.m1_5.ClockPulse2s);

            // While DisableClockPulse is set, 600000 us pass without any toggle.
            M2_1.m2_1.DisableClockPulse = 1;
            ClockPulse.Maintain(600000);
            M2_1.m2_1.DisableClockPulse = 0;
            Assert.Equal(1, M1_5.m1_5.ClockPulse1s);

            // Schedule drives the pulses while the resource runs; Stop clears them.
            StartResource();
            Pass(0);
            // 500001 us after the load is past half a second, so the 1 s pulse falls while the 10
            // s pulse stays high until Stop clears it.
            Pass(500001);
            Assert.Equal(0, M1_5.m1_5.ClockPulse1s);
            Assert.Equal(1, M1_5.m1_5.ClockPulse10s);
            Export("Stop");
            Assert.Equal(0, M1_5.m1_5.ClockPulse10s);
        }

        [Fact]
        public void EventTasksRunOnTheirEventOnly()
        {
            TInfo* info = NewTInfo();
            List<string> log = new List<string>();
            Thread ranOn = null;
            // Event task 7 is driven only by its identifier. ProcessTaskEvent(7) runs inputs, body
            // and outputs once, while 8 matches no task.
            Task e = Resource.CreateTask("Event", TaskType.TaskEvent, 3, () => { log.Add("body"); ranOn = Thread.CurrentThread; Thread.Sleep(3); }, info);
            e.SetEventTaskIdentifier(7);
            e.AddProcIO(() => log.Add("in"), () => log.Add("out"));

            Resource.ProcessTaskEvent(7);
            Resource.ProcessTaskEvent(8);
            Assert.Equal(new[] { "in", "body", "out" }, log);

            // A wake by its default period finds no start request and runs nothing.
            StartResource(e);
            e.periodRemain = 0;
            Pass(0);
            WaitIdle(e);
            Assert.Equal(3, log.Count);

            log.Clear();
            // ProcessTaskEvent2 splits one cycle across two calls by flags. The first call starts
            // the cycle and runs inputs and body; the second runs outputs and ends it. The
            // recorded duration includes the 3 ms sleep and equals iterativeDuration.
            Resource.ProcessTaskEvent2(7, (int)(EventTaskProcessFlags.StartCycle | EventTaskProcessFlags.ProcessIn | EventTaskProcessFlags.ProcessTask));
            Resource.ProcessTaskEvent2(7, (int)(EventTaskProcessFlags.ProcessOut | EventTaskProcessFlags.EndCycle));
            Assert.Equal(new[] { "in", "body", "out" }, log);
            Assert.InRange(info->usCurDur, 3000u, 1000000u);
            Assert.Equal(e.iterativeDuration, info->usCurDur);

            // Begin and End run the same three steps, this time on the task's own thread.
            Resource.BeginInvokeTaskEvent(7);
            Resource.EndInvokeTaskEvent(7);
            Assert.Equal(6, log.Count);
            Assert.Same(e.Thread, ranOn);
        }

        [Fact]
        public void SystemEventsCallTheirSubscriber()
        {
            int watchdog = 0, clrOut = 0;
            // Subscribers are matched by event number. Event 13 has none, and the two counters
            // each rise once.
            Resource.SubscribeEvent("wd", (ushort)SystemEvents.WatchDogExceeded, () => watchdog++);
            Resource.SubscribeEvent("clr", (ushort)SystemEvents.ClrOut, () => clrOut++);
            Export("CallSystemEventCB", (ushort)SystemEvents.WatchDogExceeded);
            Export("CallSystemEventCB", (ushort)SystemEvents.ClrOut);
            Export("CallSystemEventCB", (ushort)13);
            Assert.Equal(1, watchdog);
            Assert.Equal(1, clrOut);
        }

        /// <summary>
        /// Counts how many times announcing the service runs its __cb.
        /// </summary>
        class CountingService : ServiceFB
        {
            public int Calls;

            public override void __cb()
            {
                Calls++;
            }
        }

        [Fact]
        public void ServiceFbRunsAtOnceWhenStoppedAndOnceOnTheServiceTaskWhenRunning()
        {
            CountingService service = new CountingService();
            // The service task is expected at the head of the task list.
            Task serviceTask = Task.Anchor;
            Assert.Equal("ServiceThread", serviceTask.Name);

            // With state 2, an announced service runs before AnnounceService returns.
            Resource.state = 2;
            ServiceThread.AnnounceService(service);
            Assert.Equal(1, service.Calls);

            // While the resource runs, two announcements queue the service only once and set the
            // service task's periodRemain to 0. The next pass runs __cb once and clears the
            // announcement.
            StartResource(serviceTask);
            ServiceThread.AnnounceService(service);
            ServiceThread.AnnounceService(service);
            Assert.True(ServiceThread.IsAnnounced(service));
            Assert.Equal(1, service.Calls);
            Assert.Equal(0, serviceTask.periodRemain);

            Pass(0);
            WaitIdle(serviceTask);
            Assert.Equal(2, service.Calls);
            Assert.False(ServiceThread.IsAnnounced(service));
        }

        [Fact]
        public void TaskListKeepsPriorityOrderAndAnswersTheQueries()
        {
            Task current = null;
            // The list is ordered by priority number, highest first, and tasks of equal priority
            // keep their creation order: B(3), then A(1), then C(1).
            Task a = Resource.CreateTask("A", TaskType.Cyclic, 1, () => current = Task.GetCurrentTask(), null);
            Task b = Resource.CreateTask("B", TaskType.Cyclic, 3, () => { }, null);
            Task c = Resource.CreateTask("C", TaskType.TaskEvent, 1, () => { }, null);
            Assert.Same(b, Task.Anchor);
            Assert.Same(a, b.Next);
            Assert.Same(c, a.Next);

            StaticTaskProperties[] all = new StaticTaskProperties[5];
            // Returns the number of tasks and fills the array in list order; the array may be
            // larger than needed.
            Assert.Equal(3, Resource.GetStaticTaskProperties(all));
            Assert.Equal("B", all[0].Name);
            Assert.True(all[2].IsEvent);
            // The lookup by thread fills the out argument and answers false for a thread with no
            // task. The second form looks up by Task instead.
            object[] args = { a.Thread, default(StaticTaskProperties) };
            Assert.True((bool)Export("GetStaticTaskProperties", args));
            Assert.Equal("A", ((StaticTaskProperties)args[1]).Name);
            Assert.False((bool)Export("GetStaticTaskProperties", Thread.CurrentThread, default(StaticTaskProperties)));
            args = new object[] { c, default(StaticTaskProperties) };
            Assert.True((bool)Export("GetStaticTaskProperties2", args));
            Assert.Equal("C", ((StaticTaskProperties)args[1]).Name);

            int* values = stackalloc int[] { 10, 20, 0, 0 };
            // The timer registers follow list order. Setting two values gives B 10 and A 20.
            // Reading with room for 4 returns only the 3 tasks and puts C's 30 in the third slot.
            Assert.Equal(2, (int)Export("SetTaskTimerRegister", Pointer.Box(values, typeof(int*)), 2));
            c.periodRemain = 30;
            Assert.Equal(3, (int)Export("GetTaskTimerRegister", Pointer.Box(values, typeof(int*)), 4));
            Assert.Equal(20, a.periodRemain);
            Assert.Equal(30, values[2]);

            StartResource(a, b, c);
            Pass(100);
            WaitIdle(a);
            WaitIdle(b);
            WaitIdle(c);
            // GetCurrentTask gives the task whose body is running, and null on the test thread.
            Assert.Same(a, current);
            Assert.Null(Task.GetCurrentTask());
            // Forcing Active makes one task count as active. After Stop the count is 0 even though
            // the flag is still set.
            b.Active = true;
            Assert.Equal(1, (int)Export("GetActiveTasksAmount"));
            Export("Stop");
            Assert.Equal(0, (int)Export("GetActiveTasksAmount"));
            b.Active = false;
        }

        [Fact]
        public void ProcessCallsInputsHooksBodyHooksAndOutputsInOrder()
        {
            List<string> log = new List<string>();
            Task t = Resource.CreateTask("Hooks", TaskType.Cyclic, 1, () => log.Add("body"), null);
            ThreadStart begin = () => log.Add("begin"), end = () => log.Add("end");
            t.AddProcIO(() => log.Add("in"), () => log.Add("out"));
            t.AddTaskEvent(begin, end);
            // Process wraps the body in this order: inputs, begin hook, body, end hook, outputs.
            // Removing the hooks leaves only inputs, body and outputs.
            t.Process();
            Assert.Equal(new[] { "in", "begin", "body", "end", "out" }, log);

            log.Clear();
            t.RemoveTaskEvent(begin, end);
            t.Process();
            Assert.Equal(new[] { "in", "body", "out" }, log);
        }

        [Fact]
        public void WithEsmSupportATaskRunsOnTheCallerAndKeepsItsStatistics()
        {
            // With EsmSupport set, the task gets no thread of its own. Invoke runs the body on the
            // calling thread, clears Active afterwards and still records durations.
            Resource.EsmSupport = 1;
            M2_1.m2_1.EnableStackCalc = 1;
            TInfo* info = NewTInfo();
            Task current = null;
            Task t = Resource.CreateTask("Esm", TaskType.Cyclic, 1, () => current = Task.GetCurrentTask(), info);
            Assert.Null(t.Thread);
            t.Invoke();
            Assert.Same(t, current);
            Assert.False(t.Active);
            Assert.NotEqual(0xffffffffu, info->usMinDur);
        }

        [Fact]
        public void DefaultTaskCycleFollowsItsCpuShareAndHaltMakesItDueAfterOneTick()
        {
            TInfo* info = NewTInfo();
            bool halt = false;
            // The rest time follows the free CPU share. With fullCycFakt 100 and usedFakt 80, rest
            // is duration × 20 / 80, so a 2 ms body gives at least 500 us, above MinFreeTick 50.
            // Period is the duration plus the rest, and it also becomes DefaultCycle.
            Resource.fullCycFakt = 100;
            Resource.usedFakt = 80;
            Resource.MinFreeTick = 50;
            Task d = Resource.CreateTask("Default", TaskType.DefaultTask, 0, () => { Thread.Sleep(2); if (halt) Export("Halt"); }, info);

            d.Process();
            uint rest = info->usCurDur * 20 / 80;
            Assert.InRange(rest, 500u, 1000000u);
            Assert.Equal(rest, (uint)d.periodRemain);
            Assert.Equal(info->usCurDur + rest, d.Period);
            Assert.Equal(d.Period, Resource.DefaultCycle);

            // When MinFreeTick is larger than the computed rest, MinFreeTick becomes the rest.
            Resource.MinFreeTick = 1000000;
            d.Process();
            Assert.Equal(1000000, d.periodRemain);

            // A Halt from inside the body makes the task due after one tick, so periodRemain and
            // Period are both 1.
            halt = true;
            d.Process();
            Assert.Equal(1, d.periodRemain);
            Assert.Equal(1u, d.Period);
        }

        [Fact]
        public void ChangeCarriesTheStateOverAndTerminateTasksEndsTheThreads()
        {
            TInfo* oldInfo = NewTInfo(), newInfo = NewTInfo();
            ThreadStart begin = () => { };
            Task old = Resource.CreateTask("T", TaskType.Cyclic, 1, () => { }, oldInfo);
            old.AddTaskEvent(begin, null);
            old.periodRemain = 123;
            old.watchdogRemain = 456;
            old.iterativeDuration = 789;
            oldInfo->usMaxDur = 42;
            Task fresh = Resource.CreateTask("T", TaskType.Cyclic, 1, () => { }, newInfo);
            // Change takes over the hooks, timers, iterative duration and TInfo statistics from
            // the old task.
            fresh.Change(old);
            Assert.Same(begin, fresh.ProcBeg);
            Assert.Equal(123, fresh.periodRemain);
            Assert.Equal(456, fresh.watchdogRemain);
            Assert.Equal(789u, fresh.iterativeDuration);
            Assert.Equal(42u, newInfo->usMaxDur);

            StartResource(old, fresh);
            // TerminateTasks ends both threads, so each Join returns within five seconds.
            Export("TerminateTasks");
            Assert.True(old.Thread.Join(5000));
            Assert.True(fresh.Thread.Join(5000));
        }
    }
}
