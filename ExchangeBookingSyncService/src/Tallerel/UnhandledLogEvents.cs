namespace Tallerel
{
    /// <summary>
    /// Log events for exceptions nobody handled.
    /// </summary>
    public enum UnhandledLogEvents
    {
        ProgramMainUnhandledExceptions = 1
    }
}
