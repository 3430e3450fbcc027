using System;

namespace TextBoxBehaviors
{
    /// <summary>
    /// A disposable that registers itself with LiveCheckerQueue while it is alive.
    /// </summary>
    public interface IDisposableEx : IDisposable
    {
        Guid DisposableId { get; set; }

        bool IsDisposed { get; }

        void LiveCheckerQueuePush();

        void LiveCheckerQueuePop();

        void DisposeManagedResources();

        void DisposeNativeResources();
    }
}
