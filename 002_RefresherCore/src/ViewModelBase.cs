/*
 * Base for every view model: a display name, change notification for bindings, and disposal,
 * through which a subclass undoes in OnDispose what it registered when it was made.
 */
using System;
using System.ComponentModel;

namespace RefresherCore
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public string DisplayName { get; protected set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
