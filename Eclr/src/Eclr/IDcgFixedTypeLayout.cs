namespace Eclr
{
    /// <summary>
    /// Marks a class whose field layout an online change must not alter.
    /// </summary>
    public interface IDcgFixedTypeLayout
    {
    }
}
