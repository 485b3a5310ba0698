using System;
using System.ComponentModel;

namespace ValtaDex
{
    /// <summary>An object that disposes the disposables given to it along with itself (DisposableObject).</summary>
    public interface IDisposableObject : IDisposable
    {
        void AddDisposable(IDisposable disposable);
    }

    /// <summary>A disposable object that notifies bound views about property changes (NotifiableObject).</summary>
    public interface INotifiableObject : IDisposableObject, INotifyPropertyChanged
    {
    }
}
