// Stand-in for Topshelf's service configurator: ConstructUsing, WhenStarted and WhenStopped.
using System;

namespace Topshelf.HostConfigurators
{
    /// <summary>
    /// Drives the configured service: Start constructs and starts it, Stop stops it and Dispose
    /// disposes it when it is IDisposable.
    /// </summary>
    public abstract class ServiceConfigurator
    {
        public abstract void Start();
        public abstract void Stop();
        public abstract void Dispose();
    }

    public class ServiceConfigurator<T> : ServiceConfigurator where T : class
    {
        private Func<T> _factory;
        private Action<T> _started;
        private Action<T> _stopped;
        private T _service;

        public void ConstructUsing(Func<T> factory)
        {
            _factory = factory;
        }

        public void WhenStarted(Action<T> started)
        {
            _started = started;
        }

        public void WhenStopped(Action<T> stopped)
        {
            _stopped = stopped;
        }

        public override void Start()
        {
            _service = _factory();
            _started?.Invoke(_service);
        }

        public override void Stop()
        {
            _stopped?.Invoke(_service);
        }

        public override void Dispose()
        {
            (_service as IDisposable)?.Dispose();
            _service = null;
        }
    }
}
