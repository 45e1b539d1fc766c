namespace Eclr
{
    /// <summary>
    /// Marks a struct that an online change copies as it is.
    /// </summary>
    public interface IDcgNonGeneric
    {
    }
}
