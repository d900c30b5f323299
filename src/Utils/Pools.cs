using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// An object that an ObjectPool reuses; Reset drops what it holds before it goes back.
    /// </summary>
    public interface IPoolable
    {
        void Reset();
    }

    /// <summary>
    /// Reuses objects of type T. Get (also Fetch, Spawn, Rent) hands out a pooled object
    /// or a new one; Release (also Free, Recycle, Return) resets one and keeps it for later.
    /// </summary>
    public static class ObjectPool<T> where T : class, IPoolable, new()
    {
        private static readonly Stack<T> pool = new Stack<T>();

        public static int CountInactive => pool.Count;

        public static T Get() => pool.Count > 0 ? pool.Pop() : new T();

        public static T Fetch() => Get();

        public static T Spawn() => Get();

        public static T Rent() => Get();

        public static void Release(T item)
        {
            if (item == null || pool.Contains(item))
            {
                return;
            }
            item.Reset();
            pool.Push(item);
        }

        public static void Free(T item) => Release(item);

        public static void Recycle(T item) => Release(item);

        public static void Return(T item) => Release(item);
    }

    /// <summary>
    /// Reuses lists of T. Get (also Rent) hands out an empty list; Release (also Set, Free,
    /// Return) empties one and keeps it for later.
    /// </summary>
    public static class ListPool<T>
    {
        private static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static int CountInactive => pool.Count;

        public static List<T> Get() => pool.Count > 0 ? pool.Pop() : new List<T>();

        public static List<T> Rent() => Get();

        public static void Release(List<T> list)
        {
            if (list == null || pool.Contains(list))
            {
                return;
            }
            list.Clear();
            pool.Push(list);
        }

        public static void Set(List<T> list) => Release(list);

        public static void Free(List<T> list) => Release(list);

        public static void Return(List<T> list) => Release(list);
    }
}

namespace Rebellion.MessageCenter
{
}
