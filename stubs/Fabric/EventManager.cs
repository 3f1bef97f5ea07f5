// Stands in for the Fabric audio middleware's EventManager: it keeps which events play on which object, and plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
    public class EventManager
    {
        private static EventManager instance;

        public static EventManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EventManager();
                }
                return instance;
            }
        }

        // An event posted without an object is kept against null.
        private HashSet<(string eventName, GameObject gameObject)> playing = new HashSet<(string, GameObject)>();

        public void PostEvent(string eventName)
        {
            PostEvent(eventName, EventAction.PlaySound, null);
        }

        public void PostEvent(string eventName, GameObject parentGameObject)
        {
            PostEvent(eventName, EventAction.PlaySound, parentGameObject);
        }

        public void PostEvent(string eventName, EventAction eventAction)
        {
            PostEvent(eventName, eventAction, null);
        }

        /// <summary>
        /// StopSound with an object ends the event on that object; without one it ends the event everywhere.
        /// </summary>
        public void PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
        {
            if (eventAction == EventAction.StopSound)
            {
                if (ReferenceEquals(parentGameObject, null))
                {
                    playing.RemoveWhere(e => e.eventName == eventName);
                }
                else
                {
                    playing.Remove((eventName, parentGameObject));
                }
            }
            else
            {
                playing.Add((eventName, parentGameObject));
            }
        }

        // Nothing plays, so a parameter changes nothing.
        public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject)
        {
        }

        public bool IsEventActive(string eventName, GameObject parentGameObject)
        {
            return playing.Contains((eventName, parentGameObject));
        }
    }
}
