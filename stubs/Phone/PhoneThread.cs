// Stand-in for the phone's main (UI) thread, as an Android device runs it for Xamarin.Forms (no
// device here): one queue of work run in order by whichever thread drives the phone, a
// SynchronizationContext that brings awaits back onto it, and "settling": running the queue until
// no work has come for a short while and no HTTP request of the app is still under way.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Phone
{
    static class PhoneThread
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static int ownerId = -1;
        static int httpInFlight;
        static ActivityListener httpListener;

        public static readonly SynchronizationContext Context = new PhoneSyncContext();

        // Called with each crash of work run on the main thread (the app's unhandled exceptions).
        public static Action<Exception> Crashed;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == ownerId;

        public static int HttpInFlight => Volatile.Read(ref httpInFlight);

        public static void Reset()
        {
            lock (gate)
                queue.Clear();
            if (httpListener == null)
            {
                // The phone's network activity: the app's HttpClient requests, so that settling
                // waits for the server's replies.
                httpListener = new ActivityListener
                {
                    ShouldListenTo = source => source.Name == "System.Net.Http",
                    Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllData,
                    ActivityStarted = activity => Interlocked.Increment(ref httpInFlight),
                    ActivityStopped = activity => Interlocked.Decrement(ref httpInFlight),
                };
                ActivitySource.AddActivityListener(httpListener);
            }
        }

        public static void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        // Makes the calling thread the main thread (it stays so until another thread drives the
        // phone) and installs the main thread's SynchronizationContext for the call.
        public static Scope Enter()
        {
            var scope = new Scope(SynchronizationContext.Current);
            ownerId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
            return scope;
        }

        public readonly struct Scope : IDisposable
        {
            readonly SynchronizationContext previous;

            public Scope(SynchronizationContext previous)
            {
                this.previous = previous;
            }

            public void Dispose() => SynchronizationContext.SetSynchronizationContext(previous);
        }

        static bool TryTake(out Action action)
        {
            lock (gate)
            {
                if (queue.Count > 0)
                {
                    action = queue.Dequeue();
                    return true;
                }
            }
            action = null;
            return false;
        }

        public static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Crashed?.Invoke(ex);
            }
        }

        // Runs what is queued now, without waiting for more.
        public static void Drain(Action afterEach)
        {
            while (TryTake(out var action))
            {
                Execute(action);
                afterEach?.Invoke();
            }
        }

        // Runs the queue as work comes, for span.
        public static void RunFor(TimeSpan span, Action afterEach)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < span)
            {
                if (TryTake(out var action))
                {
                    Execute(action);
                    afterEach?.Invoke();
                    continue;
                }
                lock (gate)
                {
                    if (queue.Count == 0)
                        Monitor.Wait(gate, span - clock.Elapsed > TimeSpan.Zero ? span - clock.Elapsed : TimeSpan.Zero);
                }
            }
        }

        // Runs the queue until it has been empty for idle and no HTTP request is under way, or
        // until cap has passed. Returns false when it stopped at the cap.
        public static bool Settle(TimeSpan idle, TimeSpan cap, Action afterEach)
        {
            var clock = Stopwatch.StartNew();
            var lastWork = TimeSpan.Zero;
            while (true)
            {
                if (TryTake(out var action))
                {
                    Execute(action);
                    afterEach?.Invoke();
                    lastWork = clock.Elapsed;
                    continue;
                }
                var now = clock.Elapsed;
                if (now - lastWork >= idle && HttpInFlight == 0)
                    return true;
                if (now >= cap)
                    return false;
                var wait = HttpInFlight > 0 ? TimeSpan.FromMilliseconds(20) : idle - (now - lastWork);
                lock (gate)
                {
                    if (queue.Count == 0)
                        Monitor.Wait(gate, wait < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : wait);
                }
            }
        }

        sealed class PhoneSyncContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => PhoneThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    PhoneThread.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
