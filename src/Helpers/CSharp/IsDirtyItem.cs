using System;
using System.ComponentModel;

namespace Dalleno.Helpers.CSharp
{
    /// <summary>
    /// Base of the items that track unsaved changes: change notification, the dirty flag and
    /// suspending notices.
    /// </summary>
    public abstract class IsDirtyItem : IIsDirty
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        public bool IsDirty
        {
            get { return IIsDirtyImpl.IsDirtyGet(this); }
            set { IIsDirtyImpl.IsDirtySet(this, value); }
        }

        public void PropertyChangedSuspend(string propertyName, Action action)
        {
            INotifyPropertyChangedSuspendableImpl.PropertyChangedSuspend(this, propertyName, action);
        }
    }
}
