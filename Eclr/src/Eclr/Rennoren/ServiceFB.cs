using System.Iec61131Lib;
using Eclr.Rennoren;

namespace Eclr.Rennoren
{
    public class ServiceFB : IDcgFixedTypeLayout
    {
        //Ein Service ist mit anderen Services in einer Liste verkettet. 
        //Wir benötigen einen Verweis auf das nächste Element.
        internal ServiceFB next = null; 

        /// <summary>
        /// Each instance makes sure the shared service task exists; only the first call creates it.
        /// </summary>
        public ServiceFB()
        {
            ServiceThread.Initialize();
        }

        /// <summary>
        /// Overridden to do the service work, either on the service task or at once when the
        /// resource is not running.
        /// </summary>
        public virtual void __cb()
        {
        }
    }
}
