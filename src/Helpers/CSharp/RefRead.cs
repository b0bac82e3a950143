using System;
using System.ComponentModel;

namespace Dalleno.Helpers.CSharp
{
    /// <summary>
    /// A read-only reference to a value that is got on each read. Value changes are raised as
    /// "Value" when the bound source reports them.
    /// </summary>
    public class RefRead<T> : INotifyPropertyChangedSuspendable
    {
        protected Func<T> getter;

        public event PropertyChangedEventHandler PropertyChanged;

        public static implicit operator T(RefRead<T> objRef) { return objRef.Value; }

        public RefRead(T value) : this(() => value)
        {
        }

        public RefRead(
            Func<T> getter,
            Action<Action> bindRaise = null,
            Func<T, T> intercept = null
        )
        {
            this.getter = intercept == null ? getter : () => intercept(getter());
            if (bindRaise != null) { bindRaise(() => this.Raise("Value")); }
        }

        public RefRead(
            object obj,
            string propertyName,
            Func<T, T> intercept = null
        ) : this(
            () => ReflectionRethrow.Do(() => (T)obj.GetType().GetProperty(propertyName).GetValue(obj)),
            raise => Binder.Bind(obj, propertyName, raise, false),
            intercept
        )
        {
        }

        public T Value
        {
            get { return getter(); }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        public void PropertyChangedSuspend(string propertyName, Action action)
        {
            INotifyPropertyChangedSuspendableImpl.PropertyChangedSuspend(this, propertyName, action);
        }

        /// <summary>
        /// An intercept that shows the replacement where the value is null or empty.
        /// </summary>
        public static Func<string, string> InterceptStringEmpty(string replacement)
        {
            return value => string.IsNullOrEmpty(value) ? replacement : value;
        }
    }
}
