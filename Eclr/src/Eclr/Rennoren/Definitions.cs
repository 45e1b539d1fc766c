using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Iec61131Lib;

namespace Eclr.Rennoren
{
    /// <summary>
    /// Ushort-backed so the value fits a 16-bit field.
    /// </summary>
    internal enum ResourceState : ushort
    {
        Unloaded = 0,
        Loaded = 1,
        Stopped = 2,
        Running = 3
    }

    internal enum ProgramStartMode : ushort
    {
        ColdStart = 0,
        WarmStart = 1,
        HotStart = 2
    }

    public enum SystemEvents : ushort
    {
        ColdStart = 0,
        WarmStart = 1,
        HotStart = 2,
        Stop = 3,
        WatchDogExceeded = 4,
        MaximumCpuLoadExceeded = 5,
        ExcDiv0 = 6,
        ExcStack = 7,
        ExcBound = 8,
        ExcString = 9,
        ExcSystem = 10,
        RetainMasterInit = 11,
        ClrOut = 12
    }

    /// <summary>
    /// ErrorQualifier is a separate high-bit flag that goes with the identifiers below;
    /// FileErrorIdentifier and TestInfoError share the value 0x3.
    /// </summary>
    public enum ErrorCodes : ushort
    {
        ErrorQualifier                  = 0x8000,

        WatchdogErrorIdentifier         = 0x1,
        MaximumCpuLoadExceededIdentifier = 0x2,
        FileErrorIdentifier             = 0x3,
        TestInfoError                   = 0x3,
        TestInfoSringError              = 0x4,

        StrErrPlcStopIdentifier         = 0x10, // Operation stopped due to        /* STOP-Status in Applikation      */
        StrErrNoPlcStopIdentifier       = 0x11, // Operation not stopped due to    /* kein STOP-Status in Applikation */
        StrErrOutputTooShortIdentifier  = 0x12, // Output string too short
        StrErrInputTooShortIdentifier   = 0x13, // Input string too short
        StrErrInvParIdentifier          = 0x14, // Invalid Parameter pos
        StrErrIdenticalIdentifier       = 0x15, // String identical
        StrErrInvCmpIdentifier          = 0x16, // Invalid Comparator
        StrErrInvDTypeIdentifier        = 0x17, // Invalid Datatype
        StrErrFormatStrIdentifier       = 0x18, // Invalid formatstring
        StrErrInvValIdentifier          = 0x19, // Value out of range
        StrErrStrCnvIdentifier          = 0x1A, // String conversion
        NoWarmStartID                   = 0x1B, // M2_1.ProjSign old != project file new
        MaxErrors                       = 0x1C,
        ArgumentOutOfRange              = 0x1D
    }
    
    /// <summary>
    /// Flags; All is the OR of the three targets.
    /// </summary>
    [Flags]
    public enum PragmaTargets
    {
        Variables                       = 1,
        VariableGroups                  = 2,
        Pous                            = 4,
        All                             = 7
    }

    /// <summary>
    /// Low byte holds per-task steps, and the 0x0100 and 0x0200 bits mark the global cycle.
    /// </summary>
    [Flags]
    public enum EventTaskProcessFlags
    {
        Nothing                         = 0,
        ProcessIn                       = 0x01,                                         // IO In at start task
        ProcessTask                     = 0x02,                                         // POU code
        ProcessOut                      = 0x04,                                         // IO Out at end of task
        StartCycle                      = 0x0100,                                       // Start global InCycle process, IO-In before starting
        EndCycle                        = 0x0200                                        // End global InCycle process, IO-Out after exiting
    }

    public enum ExceptionCodes
    {
        OutOfMemory = 1,
        DivisionByZero = 2,
        IndexOutOfRange = 3,
        IllegalCast = 4,
        StackOverflow = 5,
        NullReference = 6,
        MissingMethod = 7,
        ThreadCreation = 8,
        ThreadAbort = 9,
        SynchronizationLockException = 10,
        BreakpointIllegal = 11,
        Breakpoint = 12,
        ExecutionEngine = 13,
        ArgumentNull = 14,
        Unhandled = 15,
        RealtimeViolation = 16, // unused: rennoren realtime violation if task duration exceeds period
        CPUOverload = 17, // unused: rennoren cpu overload if all tasks fill up their period
        ThreadInterrupt = 18,
        ThreadStopped = 19,
        IntOverflow = 20,
        /// <summary>
        /// Codes from 0x100 upward are PLC-level codes, kept apart from the runtime exception
        /// numbers below them.
        /// </summary>
        PlcStringException = 0x100,
        PlcWatchDogExceeded = 0x101,
        PlcMaximumCpuLoadExceeded = 0x102
    }

    [Native]
    public struct IOGroup
    {
        public ushort[] param;
        public UInt32 addr;
        public UInt32 size;
    }

    [Native]
    public unsafe struct IecStringHead
    {
        public Int16 Capacity;
        public Int16 Length;
    }

    [Native]
    public struct StaticTaskProperties
    {
        public string Name;
        public uint Period;
        public uint Watchdog;
        public int TaskId;
        public ushort EventId;
        public ushort Prio;
        public bool IsCyclic;
        public bool IsDefault;
        public bool IsEvent;
        public bool IsService;
    }

    /// <summary>
    /// Task types, available in RENNOREN.
    /// </summary>
    internal enum TaskType : ushort
    {
        Cyclic = 1,
        TaskEvent = 2,
        DefaultTask = 3,
        ServiceTask = 4,
    }
    /// <summary>
    /// This enum defines the typeCode number. It is used as file type marker for dumping and loading
    /// mostly simple bytestream-files extended with fileheaders.
    /// The information about which datatype is stored in a file can be read. 
    /// This is necessary in order to set up a workspace for datafile exchange 
    /// with PLC applications.
    /// </summary>
    [Managed]
    public enum TypeCode 
    {
        IecString = 256
    }

    /// <summary>
    /// Explicit offsets fix the byte layout of the shared memory image, so reordering fields or
    /// changing offsets breaks every other reader.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=4)]
    internal unsafe struct Sys2Mem2
    {
        [FieldOffset(0)]
        public byte DisMsCalc;

        [FieldOffset(1)]
        public byte EnableStackCalc;

        [FieldOffset(2)]
        public byte DisableClockPulse;
    }
    /// <summary>
    /// The declared size reserves padding past the last field.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=12)]
    internal unsafe struct SysMem1
    {
        [FieldOffset(0)]
        public uint plcTick;
 
        [FieldOffset(4)]
        public short usedTasks;
 
        [FieldOffset(6)]
        public byte modeSTOP;
 
        [FieldOffset(7)]
        public byte modeRUN;
 
        [FieldOffset(8)]
        public byte modeHALT;
        
    }

    [StructLayout(LayoutKind.Explicit, Size=32)]
    internal unsafe struct SysMem6
    {
        [FieldOffset(0)]
        public ulong ProjectSign;
    }

    /// <summary>
    /// Offset 21 is left unused so that MinFrTm sits on a 2-byte boundary.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=64)]
    internal unsafe struct SysMem2
    {
        [FieldOffset(0)]
            public ushort usTickPerSec;              // Ticker-Rate in 100% mode
        [FieldOffset(2)]
            public ushort SchedCorrection;           // Correction factor for plctick (in %)
        [FieldOffset(4)]
            public uint MaxErr;                      // Maximum error entries
        [FieldOffset(8)]
            public uint NumErr;                      // Count errors 
        [FieldOffset(12)]
            public short maxTask;                    // Maximum number of tasks

        // Config parameter for application mode
        [FieldOffset(14)]
            public short MaxSysTasks;                // tatsaechliche Tasks in der Applikation

        [FieldOffset(16)]
            public byte On;
        [FieldOffset(17)]
            public byte Ld;
        [FieldOffset(18)]
            public byte Force;
        [FieldOffset(19)]
            public byte Bp;
        [FieldOffset(20)]
            public byte Pf;
        [FieldOffset(22)]
            public ushort MinFrTm;                   // Reserved time in usec between ending task and default task
        [FieldOffset(24)]
            public uint MinLdTm;                     // Minimum cycle time
        [FieldOffset(28)]
            public uint MaxLdTm;                     // Maximum cycle time
        [FieldOffset(32)]
            public uint LdCalcTm;                    // Reserved load time for calculation of I/O, K-bus
        [FieldOffset(36)]
            public uint ScheduleInterval;            // Max. cycle time for scheduler = MinLdTm + MinFrTm

        // Watchdog controll
        [FieldOffset(40)]
            public byte WatchdogDisabled;            // yes = true/ 1, no = false/0

        [FieldOffset(41)]
            public byte IsBootProjectExisting;
        [FieldOffset(42)]
            public byte IsBootProjectExecuted;
        [FieldOffset(43)]
            public byte IsProjectRamAndBootConsistent;
        [FieldOffset(44)]
            public byte IsProjectSourceAvailable;
        [FieldOffset(45)]
            public byte EsmSupport;
        [FieldOffset(46)]
            public ushort ExceptionCode;
    }

    [StructLayout(LayoutKind.Explicit, Size=20)]
    internal unsafe struct SysMem5
    {
        [FieldOffset(0)]
            public byte ClockPulse1s;                // 1 second square wave pulse.
        [FieldOffset(1)]
            public byte ClockPulse2s;                // 2 second square wave pulse.
        [FieldOffset(2)]
            public byte ClockPulse5s;                // 5 second square wave pulse.
        [FieldOffset(3)]
            public byte ClockPulse10s;               // 10 second square wave pulse.
        [FieldOffset(10)]
            public byte IsProjectCompareDataAvailable; // Compare file available (debug)
    }

    /// <summary>
    /// 128-byte record; bytes 54 to 87 are unused, and the name string begins at 88.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=128)]
    unsafe struct TInfo : IDcgNonGeneric
    {
        [FieldOffset(0)]    public ushort Stacks;
        [FieldOffset(2)]    public ushort Prio;

        // in us
        [FieldOffset(4)]    public UInt32 usPeriod;
        [FieldOffset(8)]    public UInt32 usWd;
        [FieldOffset(12)]   public UInt16 msPeriod;
        [FieldOffset(14)]   public UInt16 msWd;
        [FieldOffset(16)]   public UInt32 usMinDur;
        [FieldOffset(20)]   public UInt32 usMaxDur;
        [FieldOffset(24)]   public UInt32 usCurDur;
        [FieldOffset(28)]   public UInt32 usMinDel;
        [FieldOffset(32)]   public UInt32 usMaxDel;
        [FieldOffset(36)]   public UInt32 usCurDel;

        // in ms
        [FieldOffset(40)]   public UInt16 msMinDur;
        [FieldOffset(42)]   public UInt16 msMaxDur;
        [FieldOffset(44)]   public UInt16 msCurDur;
        [FieldOffset(46)]   public UInt16 msMinDel;
        [FieldOffset(48)]   public UInt16 msMaxDel;
        [FieldOffset(50)]   public UInt16 msCurDel;

        [FieldOffset(52)]   public ushort maxStack;
        /// <summary>
        /// Its maximum length is set to 35 in the Task constructor.
        /// </summary>
        [FieldOffset(88)]    public IecStringEx NameStr;
    }

    /// <summary>
    /// Internal reference to persistent memory in Runtime-Betriebssystem.
    /// Used by task framework in RennorenDomain and Task to access public information or modification.
    /// </summary>
    [AT_M1(0x0000, 16)] static class M1_1
    {
        // Programstart und Taskmain
        public static SysMem1 m1_1;
    }
    [AT_M1(0x64, 20)] static class M1_5
    {
        // Sonder-Imager16-Variable fuer Applikation
        public static SysMem5 m1_5;
        internal static ProjectInfo projectInfo;
    }

    [AT_M1(0x2710, 32)] static class M1_6
    {
        // Projektzielwert und Testinformation
        public static SysMem6 m1_6;
    }
    /// <summary>
    /// Four-byte region holding the flags that switch the millisecond conversions, the stack
    /// measurement and the clock pulses.
    /// </summary>
    [AT_M2(0, 4)] static class M2_1
    {
        public static Sys2Mem2 m2_1;
    }
}
