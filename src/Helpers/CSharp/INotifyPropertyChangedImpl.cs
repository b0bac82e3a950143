/*
 * Reflection helpers for INotifyPropertyChanged types. Raise calls the object's own
 * OnPropertyChanged(PropertyChangedEventArgs). FieldSet writes a named backing field and raises
 * only when the value actually changes. FieldSet's raise action can be replaced, which the
 * suspendable variant does.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Dalleno.Helpers.CSharp
{
    public static class INotifyPropertyChangedImpl
    {
        public static void Raise(this INotifyPropertyChanged thisNotifyPropertyChanged, string propertyName)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            // Only a method named OnPropertyChanged taking the event args is used, beside any
            // overloads; a type without one raises nothing and no error is thrown.
            var method = thisNotifyPropertyChanged.GetType().GetMethod("OnPropertyChanged", flags, null, new[] { typeof(PropertyChangedEventArgs) }, null);
            if (method != null)
            {
                method.Invoke(thisNotifyPropertyChanged, new object[] { new PropertyChangedEventArgs(propertyName) });
            }
        }

        public static void FieldSet<T, TField>(
            T thisNotifyPropertyChanged,
            TField value,
            string fieldName = null,
            Action raise = null,
            [CallerMemberName] string propertyName = null
        ) where T : INotifyPropertyChanged
        {
            raise = raise ?? (() => thisNotifyPropertyChanged.Raise(propertyName));
            // The default field name lowers the first letter of the property name, so "Title"
            // gives "title"; a null or empty property name throws here.
            fieldName = fieldName ?? (propertyName.First().ToString().ToLower() + propertyName.Substring(1));

            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Looked up on the compile-time type T, not on the object's runtime type.
            var fieldInfo = typeof(T).GetField(fieldName, flags);
            if (fieldInfo == null) { throw new InvalidOperationException(typeof(T) + " does not have a field \"" + fieldName + "\""); }
            var fieldRef = new Ref<TField>(
                getter: () => ReflectionRethrow.Do(() => (TField)fieldInfo.GetValue(thisNotifyPropertyChanged)),
                setter: (newValue) => ReflectionRethrow.Do(() => fieldInfo.SetValue(thisNotifyPropertyChanged, newValue))
            );
            // Values equal under object.Equals return before writing, so no notification is sent.
            if (object.Equals(fieldRef.Value, value)) { return; }
            // This goes through Ref.Value, which checks equality again and raises "Value" on the
            // Ref itself, not on this object.
            fieldRef.Value = value;
            raise();

        }
    }
}
