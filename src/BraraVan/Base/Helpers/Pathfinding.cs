using System.Collections.Generic;

namespace BraraVan.Base.Helpers
{
    public static class Pathfinding
    {
        /// <summary>
        /// Breadth-first search over waypoint neighbours for a shortest path from from to to, both
        /// included. A negative maxSteps sets no limit. With a size above 0, a waypoint that can't
        /// take that size (the capacity rule of Waypoint.SetNext) is not entered, the goal aside.
        /// </summary>
        public static bool Find<T>(Waypoint<T> from, Waypoint<T> to, out Waypoint<T>[] path, int maxSteps = -1, int size = 0) where T : IPosition
        {
            path = null;
            if (from == null || to == null)
                return false;

            var previous = new Dictionary<Waypoint<T>, Waypoint<T>> { { from, null } };
            var steps = new Dictionary<Waypoint<T>, int> { { from, 0 } };
            var queue = new Queue<Waypoint<T>>();
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                var wp = queue.Dequeue();
                if (wp == to)
                {
                    var list = new List<Waypoint<T>>();
                    for (var w = to; w != null; w = previous[w])
                        list.Insert(0, w);
                    path = list.ToArray();
                    return true;
                }
                if (maxSteps >= 0 && steps[wp] >= maxSteps)
                    continue;
                foreach (var next in wp.neighbours)
                {
                    if (previous.ContainsKey(next))
                        continue;
                    if (size > 0 && next != to && size + next.NextAndCurSize() > 4)
                        continue;
                    previous[next] = wp;
                    steps[next] = steps[wp] + 1;
                    queue.Enqueue(next);
                }
            }
            return false;
        }
    }
}
