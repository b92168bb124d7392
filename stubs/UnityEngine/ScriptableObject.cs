// Stand-in for UnityEngine.ScriptableObject: a data asset made with CreateInstance (its Awake and
// OnEnable, when it has them, are called as Unity calls them on creation).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            foreach (string method in new[] { "Awake", "OnEnable" })
                EngineLoop.FindMethod(type, method)?.Invoke(so, null);
            return so;
        }
    }
}
