using System;
using System.Collections.Generic;

namespace ValtaDex
{
    /// <summary>
    /// This abstract class is the root of being disposable by exposing a set of <see cref="IDisposable"/>s which will recieve a Dispose in current object's Dispose method.
    /// </summary>
    public abstract class DisposableObject : IDisposableObject
    {
        /// <summary>
        /// Gets a value indicating whether this object is disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if disposed; otherwise, <c>false</c>.
        /// </value>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Everything in this list is disposed along with this object.
        /// </summary>
        private readonly List<IDisposable> disposables;

        /// <summary>
        /// Adds a disposable object to the internal list of disposables..
        /// </summary>
        /// <param name="disposable">The disposable.</param>
        public void AddDisposable(IDisposable disposable)
        {
            // Null is ignored. Duplicates are not filtered, so an object added twice is disposed
            // twice.
            if (disposable != null)
            {
                disposables.Add(disposable);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisposableObject"/> class.
        /// </summary>
        protected DisposableObject()
        {
            this.disposables = new List<IDisposable>();
        }
        /// <summary>
        /// Actual dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing, so children are disposed at most once.
            if (this.IsDisposed)
            {
                return;
            }

            // Children are disposed only on the explicit Dispose path. From the finalizer they may
            // already have been finalized.
            if (disposing && this.disposables != null)
            {
                this.disposables.ForEach(d =>
                {
                    // Each child's exception is swallowed so one failure does not stop the
                    // remaining disposals.
                    try
                    {
                        d.Dispose();
                    }
                    catch { }
                });
            }

            IsDisposed = true;
        }

        /// <summary>
        /// Performs a dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="DisposableObject"/> class.
        /// </summary>
        ~DisposableObject()
        {
            this.Dispose(false);
        }
    }
}
