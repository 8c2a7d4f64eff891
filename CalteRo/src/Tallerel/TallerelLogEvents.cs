namespace Tallerel
{
    /// <summary>
    /// Log events of the Tallerel library itself (background work that failed with nobody to tell).
    /// </summary>
    public enum TallerelLogEvents
    {
        BackgroundActionFailed = 1,
        IntervalActionFailed,
        ProcessingFailed,
        DebugAssertFailed
    }
}
