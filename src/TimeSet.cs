/*
 * Tracks which integer time steps are marked and answers whether a step is marked and where the
 * nearest marked or unmarked step lies. Each add walks to the first range that could touch the new
 * value, widens it or inserts before it, then MergeJoined folds together ranges that now overlap
 * or meet. All lookups are linear walks from the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gateways
{
    /// <summary>
    /// Holds disjoint half-open ranges [min, max) in ascending order; adjacent or overlapping ranges
    /// are joined by MergeJoined after each add.
    /// </summary>
    class TimeSet
    {
        class TimeRange
        {
            public int min, max;
            public TimeRange(int value)
            {
                min = value;
                max = value + 1;
            }
            public TimeRange(int min, int max)
            {
                this.min = min;
                this.max = max;
            }
            public bool Contains(int time)
            {
                return time >= min && time < max;
            }
        }

        LinkedList<TimeRange> times = new LinkedList<TimeRange>();

        public void AddValue(int value)
        {
            LinkedListNode<TimeRange> node = times.First;
            // Stops at the first range whose max is at least the value, the only one the value can
            // fall in or touch from below.
            while (node != null && value > node.Value.max)
                node = node.Next;
            if (node == null)
            {
                TimeRange newrange = new TimeRange(value);
                times.AddLast(new LinkedListNode<TimeRange>(newrange));
            }
            else
            {
                // With [3,5), adding 5 grows it to [3,6) and adding 2 grows it to [2,5); a value
                // further off gets its own range.
                if (node.Value.Contains(value))
                    return;
                else if (value + 1 == node.Value.min)
                    node.Value.min--;
                else if (value == node.Value.max)
                    node.Value.max++;
                else
                {
                    TimeRange newrange = new TimeRange(value);
                    times.AddBefore(node, new LinkedListNode<TimeRange>(newrange));
                }
            }
            // Needed because a grown range can now meet its neighbour, e.g. [3,6) and [6,8) become
            // [3,8).
            MergeJoined();
        }

        public void AddRange(int time0, int time1)
        {
            LinkedListNode<TimeRange> node = times.First;
            while (node != null && time0 >= node.Value.max)
                node = node.Next;
            if (node == null)
            {
                TimeRange newrange = new TimeRange(time0, time1);
                times.AddLast(new LinkedListNode<TimeRange>(newrange));
            }
            else
            {
                // Only that single range is widened; MergeJoined then joins the ranges it now
                // overlaps or meets.
                if (node.Value.Contains(time0) || node.Value.Contains(time1))
                {
                    node.Value.min = Math.Min(node.Value.min, time0);
                    node.Value.max = Math.Max(node.Value.max, time1);
                }
                else
                {
                    // A new range can cover whole ranges after it: [2,10) inserted before [5,6)
                    // absorbs it in MergeJoined.
                    TimeRange newrange = new TimeRange(time0, time1);
                    times.AddBefore(node, new LinkedListNode<TimeRange>(newrange));
                }
            }
            MergeJoined();
        }

        public void Clear()
        {
            while (times.First != null)
                times.RemoveFirst();
        }

        public void ClearBefore(int time)
        {
            // Only ranges whose max is below time are removed; one with max equal to time stays.
            while (times.First != null && time > times.First.Value.max)
                times.RemoveFirst();
        }

        public bool IsSet(int time)
        {
            LinkedListNode<TimeRange> node = times.First;
            while (node != null && !node.Value.Contains(time))
                node = node.Next;
            return (node != null);
        }

        /// <summary>
        /// Returns time itself if marked, else the last step of the nearest earlier range, or null
        /// if none; with [3,5) and [8,10), 6 gives 4, 9 gives 9 and 1 gives null.
        /// </summary>
        public int? LastActive(int time)
        {
            LinkedListNode<TimeRange> last = null;
            LinkedListNode<TimeRange> node = times.First;
            while (node != null && time >= node.Value.max)
            {
                last = node;
                node = node.Next;
            }
            if (node != null && node.Value.Contains(time))
                return time;
            else if (last == null)
                return null;
            else return last.Value.max-1;
        }

        /// <summary>
        /// Returns the step just before the range holding time, or time if it is unmarked; with
        /// [3,5), 4 gives 2 and 6 gives 6.
        /// </summary>
        public int LastInactive(int time)
        {
            LinkedListNode<TimeRange> node = times.First;
            while (node != null && time >= node.Value.max)
                node = node.Next;
            if (node != null && node.Value.Contains(time))
                return node.Value.min-1;
            else return time;
        }

        void MergeJoined()
        {
            LinkedListNode<TimeRange> node = times.First;
            while (node != null)
            {
                // Using >= means ranges that only meet, such as [3,5) and [5,7), are joined too.
                if (node.Next != null && node.Value.max >= node.Next.Value.min)
                {
                    node.Value.max = Math.Max(node.Value.max, node.Next.Value.max);
                    times.Remove(node.Next);
                }
                // After a merge the same node is checked against the range that now follows it.
                else
                    node = node.Next;
            }
        }
    }
}
