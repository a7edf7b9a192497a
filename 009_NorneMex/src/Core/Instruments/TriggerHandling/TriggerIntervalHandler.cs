using System;
using System.Collections.Generic;
using System.Linq;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Collects trigger events and turns each into a window from PreTrigger before the trigger to
    /// PostTrigger after it (µs). Windows of overlapping triggers are kept apart, so data inside
    /// both belongs to each. A trigger is taken once: a second event at the same time stamp with
    /// the same Guid (or, like the first, without one) is ignored.
    /// </summary>
    public class TriggerIntervalHandler
    {
        private readonly object syncLock = new object();
        private readonly List<long> pendingTriggers = new List<long>();
        private readonly HashSet<(long, Guid?)> seenTriggers = new HashSet<(long, Guid?)>();

        public long PreTrigger { get; private set; }
        public long PostTrigger { get; private set; }

        public TriggerIntervalHandler(long preTrigger, long postTrigger)
        {
            PreTrigger = preTrigger;
            PostTrigger = postTrigger;
        }

        /// <summary>
        /// The window of a trigger configuration, whose times are in ms.
        /// </summary>
        public TriggerIntervalHandler(TriggerConfiguration configuration)
            : this(configuration.PreTriggerTimeMilliSec * 1000L, configuration.PostTriggerTimeMilliSec * 1000L)
        {
        }

        /// <summary>
        /// Forgets all triggers, for a new run.
        /// </summary>
        public void Init()
        {
            lock (syncLock)
            {
                Reset();
                seenTriggers.Clear();
            }
        }

        /// <summary>
        /// Drops the triggers not yet handed out.
        /// </summary>
        public void Reset()
        {
            lock (syncLock)
            {
                pendingTriggers.Clear();
            }
        }

        public void AddTriggerEvent(long timestamp, Guid? guid)
        {
            lock (syncLock)
            {
                if (!seenTriggers.Add((timestamp, guid)))
                    return;
                int pos = pendingTriggers.FindLastIndex(t => t <= timestamp) + 1;
                pendingTriggers.Insert(pos, timestamp);
            }
        }

        /// <summary>
        /// Hands out, in trigger order, the windows that end at or before upTo.
        /// </summary>
        public List<WorkingInterval> GetIntervalsUpTo(long upTo)
        {
            lock (syncLock)
            {
                var done = pendingTriggers.TakeWhile(t => t + PostTrigger <= upTo).ToList();
                pendingTriggers.RemoveRange(0, done.Count);
                return done.Select(t => new WorkingInterval
                {
                    CurrentStart = t - PreTrigger,
                    CurrentStop = t + PostTrigger,
                    TriggerStart = t,
                    TriggerStop = t + PostTrigger
                }).ToList();
            }
        }

        /// <summary>
        /// Hands out the earliest trigger at or before upTo, or null when there is none.
        /// </summary>
        public WorkingInterval FindTrigger(long upTo)
        {
            lock (syncLock)
            {
                if (pendingTriggers.Count == 0 || pendingTriggers[0] > upTo)
                    return null;
                long t = pendingTriggers[0];
                pendingTriggers.RemoveAt(0);
                return new WorkingInterval { CurrentStart = t - PreTrigger, TriggerStart = t };
            }
        }
    }

    /// <summary>
    /// A handler for the start and stop triggers of a recording: the trigger itself, no window.
    /// </summary>
    public class StartTriggerIntervalHandler : TriggerIntervalHandler
    {
        public StartTriggerIntervalHandler() : base(0, 0)
        {
        }
    }
}
