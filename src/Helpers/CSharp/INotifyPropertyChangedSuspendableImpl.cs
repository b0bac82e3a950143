/*
 * Lets change notifications for one property of an object be held back while an action runs. A
 * per-object count of active suspensions for each property name is kept in a ConditionalWeakTable.
 * Raise forwards to the reflection-based Raise only when that count is zero, and FieldSet routes
 * its notification through this Raise.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Dalleno.Helpers.CSharp
{
    public static class INotifyPropertyChangedSuspendableImpl
    {
        private class INotifyPropertyChangedSuspendableImplData
        {
            /// <summary>
            /// Nested suspensions of the same name stack, so two nested calls give a count of 2,
            /// and notifications stay blocked until both return.
            /// </summary>
            public Dictionary<string, int> PropertyNameSuspendedLevel = new Dictionary<string, int>();
        }

        static ConditionalWeakTable<object, INotifyPropertyChangedSuspendableImplData> dataTable = new ConditionalWeakTable<object, INotifyPropertyChangedSuspendableImplData>();

        public static void PropertyChangedSuspend(
            this INotifyPropertyChangedSuspendable thisINotifyPropertyChangedSuspendable,
            string propertyName,
            Action action
        )
        {
            var data = dataTable.GetValue(thisINotifyPropertyChangedSuspendable, _ => new INotifyPropertyChangedSuspendableImplData());
            if (!data.PropertyNameSuspendedLevel.ContainsKey(propertyName)) data.PropertyNameSuspendedLevel.Add(propertyName, 0);
            data.PropertyNameSuspendedLevel[propertyName]++;
            // The count is lowered even when the action throws, so the property is not left
            // suspended.
            try { action(); }
            finally { data.PropertyNameSuspendedLevel[propertyName]--; }
        }

        public static void Raise(this INotifyPropertyChangedSuspendable thisINotifyPropertyChangedSuspendable, string propertyName)
        {
            // Suppressed notifications are dropped, not queued; nothing is raised when the
            // suspension ends.
            if (!dataTable.GetValue(thisINotifyPropertyChangedSuspendable, _ => new INotifyPropertyChangedSuspendableImplData()).PropertyNameSuspendedLevel.TryGetValue(propertyName, out int suspendLevel) || suspendLevel == 0)
            {
                INotifyPropertyChangedImpl.Raise(thisINotifyPropertyChangedSuspendable, propertyName);
            }
        }

        public static void FieldSet<T, TField>(
            this T thisINotifyPropertyChangedSuspendable,
            TField value,
            string fieldName = null,
            Action raise = null,
            [CallerMemberName] string propertyName = null
        ) where T : INotifyPropertyChangedSuspendable
        {
            // The default raise goes through the suspendable Raise, so a write during
            // PropertyChangedSuspend stores the value but sends no notification.
            raise = raise ?? (() => thisINotifyPropertyChangedSuspendable.Raise(propertyName));
            INotifyPropertyChangedImpl.FieldSet<T, TField>(thisINotifyPropertyChangedSuspendable, value, fieldName, raise, propertyName);
        }
    }
}
