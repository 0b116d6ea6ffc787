using System;
using System.Threading;
using System.Threading.Tasks;

namespace AppCore
{
    /// <summary>
    /// Runs an async callback after each interval, off the calling thread. The next interval
    /// starts once the callback has finished. With runImmediately the first run comes at Start;
    /// with runOnce the timer stops after one run. Stop may be called from inside the callback.
    /// </summary>
    public class Timer
    {
        private readonly int _intervalMilliseconds;
        private readonly Func<Task> _callback;
        private readonly bool _runOnce;
        private readonly bool _runImmediately;
        private CancellationTokenSource _cancellation;

        public Timer(int intervalMilliseconds, Func<Task> callback, bool runImmediately, bool runOnce)
        {
            _intervalMilliseconds = intervalMilliseconds;
            _callback = callback;
            _runImmediately = runImmediately;
            _runOnce = runOnce;
        }

        public void Start()
        {
            Stop();
            _cancellation = new CancellationTokenSource();
            var token = _cancellation.Token;
            Task.Run(() => Run(token));
        }

        public void Stop()
        {
            _cancellation?.Cancel();
            _cancellation = null;
        }

        private async Task Run(CancellationToken token)
        {
            var delay = _runImmediately ? 0 : _intervalMilliseconds;
            while (true)
            {
                try
                {
                    await Task.Delay(delay, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                await _callback();

                if (_runOnce || token.IsCancellationRequested)
                    return;

                delay = _intervalMilliseconds;
            }
        }
    }
}
