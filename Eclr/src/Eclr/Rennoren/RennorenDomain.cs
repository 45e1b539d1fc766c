/*
 * Static entry points that Resource calls into, marked [Native]. Start runs Resource.Run once and
 * then drives Resource.Schedule in an endless loop. Abort passes its event number on to Abort2.
 * The remaining methods cover restart, cycle hooks, symbol reads and writes, and a counter that
 * Resource.GetDCGCounter passes through.
 */
using System;
using Eclr.Rennoren;
using System.Threading;
using System.Iec61131Lib;

namespace Eclr.Rennoren
{
    [Native]
    public static class RennorenDomain
    {
        internal static void Start()
        {
            Resource.Run();

            // The loop has no exit, so this call and the Resource.StartProcess that makes it never
            // return.
            while (true)
            {
                Resource.Schedule();
                //give the other cores a chance to process their tasks full-time
                Thread.Sleep(1);
            }
        }

        internal static void Stop()
        {
            //dummy
        }

        //branch over to unmanaged rennoren and pass through the frame-pointer
        [ManagedAttribute]
        unsafe public static void Abort(ushort ev)
        {
            // The event number is widened to int, and the frame pointer passed on is null.
            Abort2(ev, null);
        }

        unsafe private static void Abort2(int ev, void * pFrame)
        {
            //dummy
        }

        internal static void Restart(ushort mode)
        {
            //dummy
        }

        internal static void PreCycle()
        {
            // dummy
        }

        internal static void PostCycle()
        {
            // dummy
        }

        public static ushort GetHandle()
        {
            return 0;
        }

        unsafe static public short PddWrite(byte* pSym, void* pVal, int len, ushort type)
        {
            return 1;
        }

        unsafe static public short PddRead(byte* pSym, void* pVal, int len, ushort type)
        {
            return 1;
        }

        unsafe static public short PddGetSym(void* pVal, nuint rtthndl, IecStringHead* pSym)
        {
            return 1;
        }

        unsafe static public bool PddGetRootPath(void* pVal, ref IecStringEx rootPath)
        {
            return false;
        }

        unsafe static public bool PddGetFieldName(object parent, void* pVal, ref IecStringEx fieldName)
        {
            return false;
        }

        internal static void ProcessBegin(object plcTask)
        {
        }

        internal static int GetDCGCounter()
        {
            return 0;
        }
    }
}
