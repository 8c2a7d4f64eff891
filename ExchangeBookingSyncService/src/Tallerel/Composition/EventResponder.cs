using System;

namespace Tallerel.Composition
{
    /// <summary>
    /// An event handler as an object: derived classes implement <see cref="Handle"/>, and an
    /// instance is attached with <c>someEvent += new MyResponder(...)</c>.
    /// </summary>
    public abstract class EventResponder<TEventArgs>
    {
        protected abstract void Handle(object sender, TEventArgs args);

        public static implicit operator EventHandler<TEventArgs>(EventResponder<TEventArgs> responder)
        {
            return responder == null ? null : new EventHandler<TEventArgs>(responder.Handle);
        }
    }

    /// <summary>
    /// An event responder whose sender is of a known type; the sender is cast to it.
    /// </summary>
    public abstract class EventResponder<TSender, TEventArgs>
    {
        protected abstract void Handle(TSender sender, TEventArgs args);

        private void OnEvent(object sender, TEventArgs args)
        {
            Handle((TSender)sender, args);
        }

        public static implicit operator EventHandler<TEventArgs>(EventResponder<TSender, TEventArgs> responder)
        {
            return responder == null ? null : new EventHandler<TEventArgs>(responder.OnEvent);
        }
    }
}
