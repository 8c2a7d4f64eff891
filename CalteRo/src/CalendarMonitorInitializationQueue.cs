/*
 * Processing queue whose work item calls Init on each enqueued calendar monitor.
 */
using Tallerel.Processing;

namespace CalteRo
{
    class CalendarMonitorInitializationQueue : DefaultProcessingQueue<CalendarMonitor>
    {
        public CalendarMonitorInitializationQueue()
            : base(monitor => { monitor.Init(); })
        {
            DiscardRemainingOnDispose = true;
        }
    }
}
