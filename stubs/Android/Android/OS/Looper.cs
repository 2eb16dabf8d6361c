// Stands in for android.os.Looper: the UI thread, a loop over a message queue with a SynchronizationContext for await continuations.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed partial class Looper : Java.Lang.Object
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly Thread _thread;
        private readonly Action<Exception> _onCrash;
        private int _outstanding;
        private long _lastBusy = Stopwatch.GetTimestamp();
        private bool _quit;

        private Looper(Action<Exception> onCrash)
        {
            _onCrash = onCrash;
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper { get; private set; }

        /// <summary>Starts a new UI thread and makes it the main looper (a new process); the old one stops.</summary>
        internal static Looper StartMain(Action<Exception> onCrash)
        {
            MainLooper?.Quit();
            return MainLooper = new Looper(onCrash);
        }

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Post(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                _lastBusy = Stopwatch.GetTimestamp();
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>Runs the action on this thread and waits for it; its exception is thrown to the caller.</summary>
        internal void Invoke(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        internal void OperationStarted() => Interlocked.Increment(ref _outstanding);

        internal void OperationCompleted()
        {
            Interlocked.Decrement(ref _outstanding);
            _lastBusy = Stopwatch.GetTimestamp();
        }

        /// <summary>Waits until the queue is empty, no async operation is outstanding and nothing happened for the quiet period.</summary>
        internal bool WaitIdle(TimeSpan quiet, TimeSpan timeout)
        {
            var deadline = Stopwatch.GetTimestamp() + (long)(timeout.TotalSeconds * Stopwatch.Frequency);
            while (Stopwatch.GetTimestamp() < deadline)
            {
                bool empty;
                lock (_queue)
                    empty = _queue.Count == 0 && !_running;
                if (empty && Volatile.Read(ref _outstanding) == 0 &&
                    Stopwatch.GetElapsedTime(Interlocked.Read(ref _lastBusy)) >= quiet)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        private bool _running;

        /// <summary>Stops the loop (what is still queued is dropped) and waits for the running message to end.</summary>
        internal void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                Monitor.Pulse(_queue);
            }
            // Android's quit returns at once, but this blocks until the loop thread ends, unless
            // it is called from that thread.
            if (!IsCurrentThread)
                _thread.Join();
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Action action;
                lock (_queue)
                {
                    while (_queue.Count == 0 && !_quit)
                        Monitor.Wait(_queue);
                    if (_quit)
                        return;
                    action = _queue.Dequeue();
                    _running = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The exception goes to the crash callback and the loop goes on with the next
                    // message, where on Android an uncaught exception on the main thread ends the
                    // process.
                    _onCrash?.Invoke(e);
                }
                finally
                {
                    lock (_queue)
                        _running = false;
                    Interlocked.Exchange(ref _lastBusy, Stopwatch.GetTimestamp());
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) { _looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _looper.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => _looper.OperationStarted();

            public override void OperationCompleted() => _looper.OperationCompleted();
        }
    }

    public partial class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        /// <summary>
        /// A null looper falls back to the main looper here, where Android's Handler(Looper) throws
        /// for null.
        /// </summary>
        public Handler(Looper looper) { _looper = looper ?? Looper.MainLooper; }

        public bool Post(Action action)
        {
            _looper.Post(action);
            // Always true, even after the looper quit and the action will never run; Android
            // returns false once its looper is quitting.
            return true;
        }
    }
}
