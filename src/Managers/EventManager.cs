/*
 * Dispatches game events to listeners keyed by each event's exact runtime type and defers listener
 * removal until no dispatch is in progress. Listeners are added through
 * EventLifecycleManagerHelper, which wraps each one in a ManagedEvent handle. The helper's Destroy
 * routes every handle through Unregister, which queues the removal. TriggerEvent tracks nesting in
 * _triggerLevel, and queued removals are applied only once no dispatch is in progress, so a
 * listener list is not shrunk while it is being walked.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Events;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Managers
{
    public class EventManager
    {
        /// <summary>
        /// Listener lists per event type. A type gets its list on first registration and keeps it
        /// afterwards, even when the list is empty.
        /// </summary>
        private readonly Dictionary<Type, List<Action<GameEvent>>> _eventListener;

        /// <summary>
        /// Removals queued by Unregister, applied only when _triggerLevel is 0.
        /// </summary>
        private readonly List<Tuple<Type, Action<GameEvent>>> _eventToUnregister;

        /// <summary>
        /// Depth of nested TriggerEvent calls. A listener that triggers another event raises it to
        /// 2.
        /// </summary>
        private int _triggerLevel;

        private readonly HashSet<Type> _notLoggedGameEvents;

        public EventManager()
        {
            _eventListener = new Dictionary<Type, List<Action<GameEvent>>>();
            _eventToUnregister = new List<Tuple<Type, Action<GameEvent>>>();
            _triggerLevel = 0;
            _notLoggedGameEvents = new HashSet<Type> { typeof(SoundGameEvent), typeof(DisplayEfficiencyTooltipGameEvent) };
        }

        /// <summary>
        /// The lookup uses gameEvent.GetType() rather than TYPE_EVENT, so listeners registered for
        /// a base class do not receive derived events. The index loop reads Count on each pass, so
        /// a listener added during dispatch is called in the same pass. The finally block keeps the
        /// depth correct when a listener throws.
        /// </summary>
        public void TriggerEvent<TYPE_EVENT>(TYPE_EVENT gameEvent) where TYPE_EVENT : GameEvent
        {
            Type eventType = gameEvent.GetType();

            // Trace event
            if (!_notLoggedGameEvents.Contains(eventType))
            {
                Debug.Log($"EVENT TRIGGERED: <color=#ffa500ff>{eventType.Name}</color>: <size=10>{gameEvent}</size>");
            }

            // Trigger event
            if (_eventListener.TryGetValue(eventType, out var functionList))
            {
                _triggerLevel++;
                try
                {
                    for (int index = 0; index < functionList.Count; ++index)
                    {
                        Action<GameEvent> receiver = functionList[index];
                        receiver.Invoke(gameEvent);
                    }
                }
                finally
                {
                    _triggerLevel--;
                }
            }
            // This runs even when the event has no listeners, so queued removals are applied after
            // any outermost trigger.
            TryToCleanUnregisterEvents();
        }

        private ManagedEvent<GameEvent> Register<TYPE_EVENT>(Action<GameEvent> eventAction) where TYPE_EVENT : GameEvent
        {
            if (!_eventListener.TryGetValue(typeof(TYPE_EVENT), out var listOfEvents))
            {
                listOfEvents = new List<Action<GameEvent>>();
                _eventListener.Add(typeof(TYPE_EVENT), listOfEvents);
            }

            // Manage new listener
            listOfEvents.Add(eventAction);

            // Return for easier unregistering
            var managedEvent = new ManagedEvent<GameEvent>(this, eventAction, typeof(TYPE_EVENT));
            return managedEvent;
        }

        /// <summary>
        /// The removal is queued and applied at once if no dispatch is running. List.Remove drops
        /// only the first matching delegate.
        /// </summary>
        private void Unregister(Type eventType, Action<GameEvent> eventAction)
        {
            _eventToUnregister.Add(new Tuple<Type, Action<GameEvent>>(eventType, eventAction));
            TryToCleanUnregisterEvents();
        }

        private void TryToCleanUnregisterEvents()
        {
            if (_triggerLevel <= 0)
            {
                // Unregister planned events
                foreach (var eventToUnregister in _eventToUnregister)
                {
                    if (_eventListener.TryGetValue(eventToUnregister.Item1, out var eventList))
                    {
                        eventList.Remove(eventToUnregister.Item2);
                    }
                }

                _eventToUnregister.Clear();
            }
        }

        /// <summary>
        ///     This class aims to make event manager usage easier by managing unsubscribe
        /// </summary>
        public class EventLifecycleManagerHelper
        {
            private readonly EventManager _eventManager;

            private readonly List<ManagedEvent<GameEvent>> _managedEvents = new List<ManagedEvent<GameEvent>>();

            public EventLifecycleManagerHelper(EventManager eventManager)
            {
                _eventManager = eventManager;
            }

            /// <summary>
            /// Finalizer check that Destroy emptied the handles. It runs on the garbage collector's
            /// schedule, not at a fixed point.
            /// </summary>
            ~EventLifecycleManagerHelper()
            {
                Assert.AreEqual(0, _managedEvents.Count, "Destroy function has not been called to destroy registered events");
            }

            public void Destroy()
            {
                foreach (var gameEvent in _managedEvents)
                {
                    gameEvent.Destroy();
                }

                _managedEvents.Clear();
            }

            public void RegisterManagedEvent<TYPE_EVENT>(Action<GameEvent> gameEvent) where TYPE_EVENT : GameEvent
            {
                ManagedEvent<GameEvent> managedEvent = _eventManager.Register<TYPE_EVENT>(gameEvent);
                _managedEvents.Add(managedEvent);
            }
        }

        private class ManagedEvent<TYPE_EVENT> where TYPE_EVENT : GameEvent
        {
            private readonly EventManager _eventManager;
            private readonly Action<GameEvent> _eventAction;
            private Type _eventType;

            public ManagedEvent(EventManager eventManager, Action<GameEvent> eventAction, Type eventType)
            {
                _eventManager = eventManager;
                _eventAction = eventAction;
                _eventType = eventType;
            }

            public void Destroy()
            {
                _eventManager.Unregister(_eventType, _eventAction);
            }
        }
    }
}
