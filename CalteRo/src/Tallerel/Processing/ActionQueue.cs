using System;

namespace Tallerel.Processing
{
    /// <summary>
    /// Runs enqueued actions one after another on a single background worker. With
    /// <see cref="DefaultProcessingQueue{T}.Capacity"/> 1, a request that arrives while one is
    /// already waiting is dropped, since the waiting one will do the same work.
    /// </summary>
    public class ActionQueue : DefaultProcessingQueue<Action>
    {
        public ActionQueue()
            : base(action => action(), 1)
        {
        }
    }
}
