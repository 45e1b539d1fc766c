namespace Eclr
{
    /// <summary>
    /// Base of the classes that carry their state across an online change: the runtime calls
    /// Change on the new instance with the old one, and Epilog once the change is done.
    /// </summary>
    public class DcgNonGeneric
    {
        public virtual void Change(object o)
        {
        }

        public virtual void Epilog(object o)
        {
        }
    }
}
