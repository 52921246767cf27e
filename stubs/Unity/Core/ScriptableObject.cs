// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;

namespace UnityEngine
{
    /// <summary>A data object outside the scene.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
            StandIn.Engine.CallScriptableMessage(o, "Awake");
            StandIn.Engine.CallScriptableMessage(o, "OnEnable");
            return o;
        }
    }
}
