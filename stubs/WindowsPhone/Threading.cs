// Stand-in for the phone's UI thread: one dispatcher with a queue and a virtual clock.
// Time passes only when the device waits.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static Dispatcher Current = new Dispatcher();

        internal TimeSpan Now;
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<Tuple<TimeSpan, object, Action>> scheduled = new List<Tuple<TimeSpan, object, Action>>();

        public void BeginInvoke(Action a) { queue.Enqueue(a); }

        /// <summary>Runs the action once the clock has passed the delay; an owner has one action at a time.</summary>
        internal void Schedule(object owner, TimeSpan delay, Action action)
        {
            Cancel(owner);
            scheduled.Add(Tuple.Create(Now + delay, owner, action));
        }

        internal void Cancel(object owner) { scheduled.RemoveAll(entry => entry.Item2 == owner); }

        internal Action NextQueued() { return queue.Count > 0 ? queue.Dequeue() : null; }

        /// <summary>Moves the clock to the earliest action due by the time given and hands it out, or returns null.</summary>
        internal Action NextDue(TimeSpan until)
        {
            var next = scheduled.Where(entry => entry.Item1 <= until).OrderBy(entry => entry.Item1).FirstOrDefault();
            if (next == null) return null;
            scheduled.Remove(next);
            Now = next.Item1;
            return next.Item3;
        }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Dispatcher.Current.Schedule(this, Interval, OnTick);
        }

        public void Stop()
        {
            Dispatcher.Current.Cancel(this);
        }

        void OnTick()
        {
            Dispatcher.Current.Schedule(this, Interval, OnTick);
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
