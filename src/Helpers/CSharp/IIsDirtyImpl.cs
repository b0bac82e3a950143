/*
 * Attaches a dirty flag to any IIsDirty object, kept in a ConditionalWeakTable so the flag lives
 * only as long as the object, and sets it when bound properties change.
 */
using System.Runtime.CompilerServices;

namespace Dalleno.Helpers.CSharp
{
    public static class IIsDirtyImpl
    {
        private class IIsDirtyImplData
        {
            public bool IsDirty = false;
        }

        static ConditionalWeakTable<object, IIsDirtyImplData> dataTable = new ConditionalWeakTable<object, IIsDirtyImplData>();

        public static bool IsDirtyGet(IIsDirty thisIsDirty)
        {
            // The first access creates the entry, so an object that was never set reads false.
            return IIsDirtyImpl.dataTable.GetValue(thisIsDirty, _ => new IIsDirtyImplData()).IsDirty;
        }
        public static void IsDirtySet(IIsDirty thisIsDirty, bool value)
        {
            IIsDirtyImpl.dataTable.GetValue(thisIsDirty, _ => new IIsDirtyImplData()).IsDirty = value;
        }


        public static void On(this IIsDirty thisIsDirty, params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                // The callback only ever sets the flag to true; clearing it is left to IsDirtySet.
                Binder.Bind(thisIsDirty, propertyName, () => IsDirtySet(thisIsDirty, true), boundNow: false);
            }
        }
    }
}
