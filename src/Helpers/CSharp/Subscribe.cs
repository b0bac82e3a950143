using System;

namespace Dalleno.Helpers.CSharp
{
    public static class Subscribe
    {
        /// <summary>
        /// Runs body on the next raise of the event only: the handler takes itself off first.
        /// With now, body runs at once instead and nothing is subscribed.
        /// </summary>
        public static void Once(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe, Action body, bool now)
        {
            if (now)
            {
                body();
                return;
            }
            EventHandler handler = null;
            handler = (sender, args) =>
            {
                unsubscribe(handler);
                body();
            };
            subscribe(handler);
        }

        /// <summary>
        /// Keeps a handler on an event of whatever state getState returns: on each change of the
        /// state, the handler leaves the old state and a new one made for the new state joins it,
        /// and onState runs for the new state. The same happens now for the current state.
        /// </summary>
        public static void FollowStateEvent<TState, THandler>(
            Func<TState> getState,
            Action<EventHandler> onStateChanged,
            Action<TState, THandler> subscribe,
            Action<TState, THandler> unsubscribe,
            Func<TState, THandler> makeHandler,
            Action<TState> onState)
            where TState : class
        {
            TState state = null;
            THandler handler = default(THandler);
            Action follow = () =>
            {
                if (state != null) unsubscribe(state, handler);
                state = getState();
                if (state == null) return;
                handler = makeHandler(state);
                subscribe(state, handler);
                if (onState != null) onState(state);
            };
            onStateChanged((sender, args) => follow());
            follow();
        }
    }
}
