using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Ixtevo.objectifBootstrapper
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void FirePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot cause a null invocation.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sets the backing field to a new value, and fires the appropriate property changed event.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="backingField">Backing field to update.</param>
        /// <param name="value">New value of the property.</param>
        /// <returns>True if the property was changed.</returns>
        protected virtual bool SetPropertyValue<T>(string propertyName, ref T backingField, T value)
        {
            // Object.Equals copes with null on either side and uses the type's Equals override; an
            // equal value neither writes the field nor raises PropertyChanged, and returns false.
            if (!Object.Equals(backingField, value))
            {
                backingField = value;

                FirePropertyChanged(propertyName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the backing field to a new value, and fires the appropriate property changed event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="backingField">Backing field to update.</param>
        /// <param name="value">New value of the property.</param>
        /// <param name="validationFunc">Validation function.</param>
        protected virtual void SetPropertyValue<T>(string propertyName, ref T backingField, T value, Func<T, string> validationFunc)
        {
            if (!Object.Equals(backingField, value))
            {
                // Validation runs only for a differing value; any non-null message throws
                // InvalidOperationException and leaves the field and listeners untouched.
                var error = validationFunc(value);
                if (error == null)
                {
                    SetPropertyValue(propertyName, ref backingField, value);
                }
                else
                {
                    throw new InvalidOperationException(error);
                }
            }
        }
    }
}
