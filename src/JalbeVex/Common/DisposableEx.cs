/*
 * Base class that adds each instance to LiveCheckerQueue when constructed and removes it on the
 * first Dispose. Dispose runs once: it calls the virtual managed hook, then the native hook,
 * suppresses finalization, then pops the instance from the queue.
 */
using System;
using TextBoxBehaviors;

namespace JalbeVex.Common
{
    public class DisposableEx : IDisposable, IDisposableEx
    {
        private Guid disposableId;

		private bool isDisposed;

		public Guid DisposableId
		{
			get
			{
				return this.disposableId;
			}
			set
			{
				// Guid.Empty is ignored, so an assigned id cannot be cleared back to empty.
				if (value != Guid.Empty)
				{
					this.disposableId = value;
				}
			}
		}

        public void LiveCheckerQueuePush()
        {
            LiveCheckerQueue.Push(this);
        }

        public void LiveCheckerQueuePop()
        {
            LiveCheckerQueue.Pop(this);
        }

        public DisposableEx()
        {
            this.LiveCheckerQueuePush();
        }


		public bool IsDisposed
		{
			get
			{
				return this.isDisposed;
			}
			private set
			{
				this.isDisposed = value;
			}
		}

		public void Dispose()
		{
			if (this.IsDisposed)
			{
				return;
			}
			// The flag is set before the hooks run, so a nested Dispose call from inside an
			// override returns at once.
			this.IsDisposed = true;
			this.DisposeManagedResources();
			this.DisposeNativeResources();
			GC.SuppressFinalize(this);
			this.LiveCheckerQueuePop();
		}

        public virtual void DisposeManagedResources()
        {
        }

        public virtual void DisposeNativeResources()
        {
        }
	}
}
