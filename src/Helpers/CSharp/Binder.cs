using System;
using System.ComponentModel;

namespace Dalleno.Helpers.CSharp
{
    /// <summary>
    /// Runs actions on property changes. An INotifyPropertyChanged source is followed through
    /// PropertyChanged; any other object through its event named after the property plus
    /// "Changed" (e.g. TextChanged, CheckedChanged).
    /// </summary>
    public static class Binder
    {
        public static void Bind(object obj, string propertyName, Action action, bool boundNow = true)
        {
            var notifying = obj as INotifyPropertyChanged;
            if (notifying != null)
            {
                notifying.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == propertyName) action();
                };
            }
            else
            {
                var eventInfo = obj.GetType().GetEvent(propertyName + "Changed");
                if (eventInfo == null)
                {
                    throw new ArgumentException(obj.GetType() + " does not notify changes of \"" + propertyName + "\"");
                }
                EventHandler handler = (sender, args) => action();
                eventInfo.AddEventHandler(obj, Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method));
            }
            if (boundNow) action();
        }

        /// <summary>
        /// Copies the source property to the target now and on each change; with twoWay, changes
        /// of the target are copied back. An exception of a copy goes to the handler: when it
        /// returns true the exception is taken as handled and the target shows the source again.
        /// </summary>
        public static void Bind<T>(object source, string sourceProperty, object target, string targetProperty, bool twoWay = true, Func<Exception, bool> handler = null)
        {
            var sourceInfo = source.GetType().GetProperty(sourceProperty);
            var targetInfo = target.GetType().GetProperty(targetProperty);
            Func<object, System.Reflection.PropertyInfo, T> get = (obj, info) => ReflectionRethrow.Do(() => (T)info.GetValue(obj));
            Action<object, System.Reflection.PropertyInfo, T> set = (obj, info, value) =>
            {
                if (!object.Equals(get(obj, info), value)) ReflectionRethrow.Do(() => info.SetValue(obj, value));
            };
            Action toTarget = () => set(target, targetInfo, get(source, sourceInfo));

            Bind(source, sourceProperty, toTarget);
            if (twoWay)
            {
                Bind(target, targetProperty, () =>
                {
                    try
                    {
                        set(source, sourceInfo, get(target, targetInfo));
                    }
                    catch (Exception exception)
                    {
                        if (handler == null || !handler(exception)) throw;
                        toTarget();
                    }
                }, false);
            }
        }
    }
}
