/*
 * Runs ServiceFB callbacks on one shared cyclic task. Initialize creates that task once, with Exec
 * as its body. While the resource is Running, AnnounceService appends a service to a singly linked
 * list threaded through ServiceFB.next and zeroes the task's periodRemain, so Schedule invokes the
 * task on its next pass; Exec then drains the list. In any other state the callback runs at once.
 * first, last and count are shared and changed only under a lock on serviceTask.
 */
using System;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    public static class ServiceThread
    {
        private static ServiceFB first = null;
        private static ServiceFB last = null;
        private static int count = 0;
        private static Task serviceTask = null;

        public static unsafe void Initialize()
        {
            if (serviceTask == null)
                serviceTask = Resource.CreateTask("ServiceThread", TaskType.Cyclic, 1, Exec, null);
        }

        public static void AnnounceService(ServiceFB service)
        {
            // Only Running queues the service; in every other state the callback runs at once on
            // the caller's thread.
            if (Resource.state == (ushort)ResourceState.Running)
            {
                // Locking serviceTask requires Initialize to have run; every ServiceFB constructor
                // calls it.
                lock (serviceTask)
                {
                    // A queued service either has a next link or is the tail, so announcing it
                    // again while it is queued keeps a single entry.
                    if (service != last && service.next == null) //nur wenn der Service wirklich einmalig ist - also ev. nicht in der Liste
                        Enqueue(service);
                }

                // A periodRemain of 0 looks to Schedule like a used-up period.
                serviceTask.periodRemain = 0;
            }
            else
            {
                if (service != null)
                    service.__cb();
            }
        }

        public static bool IsAnnounced(ServiceFB service)
        {
            bool r = false;
            // Same membership test as AnnounceService, read here without taking the lock.
            if (service.next != null || service == last)
                r = true;
            return r;
        }

        #region first/last/count-Liste
        private static void Enqueue(ServiceFB service)
        {
            if (first == null)
                first = service;
            else
                last.next = service;

            last = service;
            count++;
        }
        private static ServiceFB Dequeue()
        {
            ServiceFB service = null;

            if (first != null)
            {
                service = first;
                first = first.next;

                // Clearing next lets the service be announced again once it has been taken out.
                service.next = null;

                if (last == service)
                    last = null;
                count--;
            }

            return service;
        }
        #endregion

        private static void Exec()
        {
            // int.MaxValue lets the queue count alone bound the pass.
            Exec2(int.MaxValue);
        }

        //Hauptmethode des ServiceThreads. Sie führt sämtliche gelisteten Service cb()-Methoden aus
        private static void Exec2(int timeout_ms)
        {
            int tm = System.Environment.TickCount;
            int elapsed = 0;

            // Takes a snapshot of count, so only services queued before the pass starts run now.
            // For example, with 3 queued and a callback that announces a 4th, 3 run and the 4th
            // waits for the next pass.
            int element = count;
            while (0 < element && elapsed < timeout_ms)
            {
                ServiceFB service = null;

                // The lock covers only the dequeue, so other threads can announce while a callback
                // runs.
                lock (serviceTask)
                    service = Dequeue();

                if (service == null)
                    break;

                //Ausführung == Aufruf der virtuellen cb()-Methode
                service.__cb();

                element--;
                
                elapsed = System.Environment.TickCount - tm;
            }
        }
    }
}
