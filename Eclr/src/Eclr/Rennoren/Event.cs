/*
 * Named holder for a delegate that Resource runs as a system event callback.
 */
using System.Threading;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    class Event : DcgNonGeneric
    {
        public string Name;
        public ThreadStart EventProcess;

        public Event() { }

        public void Invoke()
        {
            // With no delegate set, Invoke does nothing, so an empty slot is harmless.
            if (EventProcess != null)
                EventProcess();
        }
    }
}
