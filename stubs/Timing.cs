// Stand-in for the delayed-call library (MovementEffects.Timing): calls that fire after a delay
// on the engine's time, and calls repeated each frame for a time, then a closing call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MovementEffects
{
    public static class Timing
    {
        class Call
        {
            public float start, time;
            public Action each, done;
        }

        static readonly List<Call> calls = new List<Call>();

        internal static int Count => calls.Count;
        internal static void Clear() => calls.Clear();

        public static void CallDelayed(float delay, Action action) => calls.Add(new Call { start = Time.time, time = delay, done = action });

        public static void CallContinuously(float timeframe, Action onUpdate, Action onDone) =>
            calls.Add(new Call { start = Time.time, time = timeframe, each = onUpdate, done = onDone });

        internal static void Update()
        {
            foreach (var call in calls.ToList())
            {
                call.each?.Invoke();
                if (Time.time - call.start < call.time) continue;
                calls.Remove(call);
                call.done?.Invoke();
            }
        }
    }
}
