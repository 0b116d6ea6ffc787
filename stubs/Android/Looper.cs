// Stand-in for Android.OS.Looper and Handler: the app's main thread, which runs posted work one item at a time, with a synchronization context so that work awaited there resumes there.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>
        /// The process's main thread, started on first use.
        /// </summary>
        public static Looper MainLooper { get; } = new Looper();

        /// <summary>
        /// The main looper on the main thread; null on any other thread.
        /// </summary>
        public static Looper MyLooper()
        {
            return Thread.CurrentThread == MainLooper._thread ? MainLooper : null;
        }

        internal void Post(Action action)
        {
            _queue.Add(action);
        }

        /// <summary>
        /// An exception that escapes a posted item is written to the error output and the loop
        /// goes on.
        /// </summary>
        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine(exception);
                }
            }
        }

        private class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                _looper.Post(() => callback(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    public class Handler
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }
    }
}
