/*
 * A readable and writable reference to a value reached through delegates, a captured local, or a
 * named property of another object; its Value setter skips equal writes.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dalleno.Helpers.CSharp
{
    public class Ref<T> : RefRead<T>
    {
        protected Action<T> setter;
        private bool raise;
        public static implicit operator T (Ref<T> objRef) { return objRef.Value; }

        public Ref(
            Func<T> getter,
            Action<T> setter,
            Action<Action> bindRaise = null,
            Func<T, T> intercept = null
        ) :
            base(getter, bindRaise, intercept)
        {
            this.setter = setter;
            // Value raises its own change only when no bindRaise was given; with one, the setter
            // sends nothing itself.
            raise = bindRaise == null;
        }

        /// <summary>
        /// The captured parameter initialValue is the storage: the setter lambda writes to it and
        /// the getter reads it back.
        /// </summary>
        public Ref(
            T initialValue = default(T),
            Func<T, T> intercept = null
        ) : this(
            () => initialValue,
            value => initialValue = value,
            intercept: intercept
        )
        {
        }

        /// <summary>
        /// Each read and write reflects on the object's runtime type again, and bindRaise binds to
        /// that property through Binder.
        /// </summary>
        public Ref(
            object obj,
            string propertyName,
            Func<T, T> intercept = null
        ) : this(
            () => ReflectionRethrow.Do(() => (T)obj.GetType().GetProperty(propertyName).GetValue(obj)),
            (value) => ReflectionRethrow.Do(() => obj.GetType().GetProperty(propertyName).SetValue(obj, value)),
            (bind) => Binder.Bind(obj, propertyName, bind, false),
            intercept
        )
        {
        }

        public T Value
        {
            get { return getter(); }
            set
            {
                // Equal writes return without calling the setter or raising.
                if (object.Equals(getter(), value)) return;
                setter(value);
                if (raise) { INotifyPropertyChangedSuspendableImpl.Raise(this, "Value"); }
            }
        }
    }
}
