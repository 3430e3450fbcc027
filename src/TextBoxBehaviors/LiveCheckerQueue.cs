using System;
using System.Collections.Generic;

namespace TextBoxBehaviors
{
    /// <summary>
    /// Keeps the objects that are created and not yet disposed, so leaks can be found.
    /// </summary>
    public static class LiveCheckerQueue
    {
        private static readonly HashSet<IDisposableEx> liveItems = new HashSet<IDisposableEx>();

        public static void Push(IDisposableEx item)
        {
            lock (liveItems)
                liveItems.Add(item);
        }

        public static void Pop(IDisposableEx item)
        {
            lock (liveItems)
                liveItems.Remove(item);
        }

        public static void DisposeItem(IDisposable item)
        {
            item?.Dispose();
        }
    }
}
