/*
 * Change notification for models whose properties are named by an expression, such as () => Name,
 * so that a renamed property cannot leave a stale name behind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace RefresherCore
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }

        /// <summary>
        /// Stores the value and notifies only when it differs from the stored one; the result tells
        /// whether it did.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            NotifyPropertyChanged(property);
            return true;
        }
    }
}
