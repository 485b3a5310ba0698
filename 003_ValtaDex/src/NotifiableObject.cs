using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System;
using System.Linq.Expressions;

namespace ValtaDex
{
    /// <summary>
    /// A disposable base object which notifies bound views about property changes.
    /// </summary>
    /// <seealso cref="ValtaDex.DisposableObject" />
    /// <seealso cref="ValtaDex.INotifiableObject" />
    public abstract class NotifiableObject : DisposableObject, INotifiableObject
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets other objects raise this object's notifications. Obsolete makes every such call
        /// produce a compiler warning.
        /// </summary>
        [Obsolete("You should NEVER call RaisePropertyChanged on another object but yourself!")]
        public void ExternalRaisePropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises the property changed event to notify an update has happened in a binded property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot make
            // the invocation hit null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises a property changed event to notify an update has happened in a binded property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyExpression">The property expression.</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The name comes from an expression such as () => Title, so renaming the property
            // keeps the notification in step.
            var propertyName = propertyExpression.ExtractPropertyName();
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Verifies the name of the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <exception cref="System.ArgumentException"></exception>
        [Conditional("DEBUG")]
        public void VerifyPropertyName(string propertyName)
        {
            // Throws when the name is not a property visible to TypeDescriptor on this instance.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                throw new ArgumentException(
                    string.Format("Invalid property name: {0} on type {1}", propertyName, GetType().FullName), propertyName);
        }
    }
}
