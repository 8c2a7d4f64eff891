namespace Tallerel.Utils
{
    /// <summary>
    /// By declaration order, x86 is 0 and x64 is 1; reordering the members changes these values.
    /// </summary>
    public enum Bitness
    {
        x86,
        x64
    }
}
