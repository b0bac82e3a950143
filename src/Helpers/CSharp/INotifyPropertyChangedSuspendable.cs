/*
 * Adds to INotifyPropertyChanged one method that takes a property name and an action delegate.
 */
namespace Dalleno.Helpers.CSharp
{
    using System;
    using System.ComponentModel;

    public interface INotifyPropertyChangedSuspendable : INotifyPropertyChanged
    {
        void PropertyChangedSuspend(string propertyName, Action action);
    }
}
