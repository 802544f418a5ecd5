/*
 * Pools reusable objects so callers can recycle them instead of allocating new ones. Each class
 * keeps one static queue per type argument: Get dequeues an item or builds one, and Set resets an
 * item and queues it. Two classes pool LinkedListNode<T> wrappers; the last one fills empty nodes
 * from Cache<T> and empties that pool as well on Clear.
 */
using System.Collections.Generic;

namespace CybeVan.Core.Tool
{
    internal static class Cache<T> where T : IValueReset, new()
    {
        /// <summary>
        /// Static, so every caller of Cache&lt;T&gt; for the same T shares this one queue.
        /// </summary>
        private static Queue<T> cache = new Queue<T>();

        public static T Get()
        {
            if (cache.Count > 0)
                return cache.Dequeue();
            return new T();
        }

        public static void Set(T value)
        {
            if (value == null)
            {
                return;
            }
            // Resetting on return means Get can hand out a pooled item without resetting it again.
            value.Reset();
            cache.Enqueue(value);
        }

        public static void Clear()
        {
            cache.Clear();
        }
    }

    internal static class LinkListNodeCache<T> where T : IValueReset, new()
    {
        private static Queue<LinkedListNode<T>> caches = new Queue<LinkedListNode<T>>();

        public static LinkedListNode<T> Get()
        {
            if (caches.Count > 0)
                return caches.Dequeue();
            return new LinkedListNode<T>(new T());
        }

        public static void Set(LinkedListNode<T> value)
        {
            if (value == null)
                return;
            // Nodes always enter the pool with a non-null Value, so nodes from Get need no null
            // check.
            if (value.Value == null)
                value.Value = new T();
            else
                value.Value.Reset();
            caches.Enqueue(value);
        }

        public static void Set(LinkedList<T> list, LinkedListNode<T> node)
        {
            // A node still attached to a list cannot be inserted into another list, so it is
            // detached before pooling.
            list.Remove(node);
            Set(node);
        }

        public static void Clear()
        {
            caches.Clear();
        }
    }

    internal static class LinkListNodeCacheWithTCache<T> where T : IValueReset, new()
    {
        private static Queue<LinkedListNode<T>> caches = new Queue<LinkedListNode<T>>();

        public static LinkedListNode<T> Get()
        {
            if (caches.Count > 0)
                return caches.Dequeue();
            return new LinkedListNode<T>(Cache<T>.Get());
        }

        public static void Set(LinkedListNode<T> value)
        {
            if (value == null)
                return;
            if (value.Value == null)
                value.Value = Cache<T>.Get();
            else
                value.Value.Reset();
            caches.Enqueue(value);
        }

        public static void Set(LinkedList<T> list, LinkedListNode<T> node)
        {
            list.Remove(node);
            Set(node);
        }

        public static void Clear()
        {
            // Values go back to Cache<T> first, but both pools are then emptied, so nothing stays
            // pooled.
            foreach (var node in caches)
            {
                Cache<T>.Set(node.Value);
            }
            caches.Clear();
            Cache<T>.Clear();
        }
    }
}
