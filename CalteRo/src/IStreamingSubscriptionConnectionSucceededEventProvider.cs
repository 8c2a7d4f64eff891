using System;

namespace CalteRo
{
    /// <summary>
    /// Tallerel may share the actual exchange streaming subscription between threads.  This interface can be used to
    /// create library code that responds to events from a subscription manager indicate that it has successfully 
    /// subscribed.
    /// </summary>
    public interface IStreamingSubscriptionConnectionSucceededEventProvider
    {
        /// <summary>
        /// Raised when a shared streaming subscription has connected, so listeners can react.
        /// </summary>
        event EventHandler OnSubscriptionSuccessful;
    }
}
