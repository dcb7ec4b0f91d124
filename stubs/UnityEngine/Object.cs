// Stand-in for Unity's UnityEngine.Object: names, Destroy at the end of the frame, Instantiate of a whole
// hierarchy, DontDestroyOnLoad, and the "destroyed object equals null" comparison.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                EngineHost.destroyQueue.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                // A child object is ignored here with no message, while Unity logs a warning that
                // DontDestroyOnLoad only works for root objects.
                return;
            }
            if (go.transform.parent == null)
            {
                go.keepOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Only game objects and components can be cloned here; Unity also instantiates
                // other objects such as ScriptableObject assets.
                throw new ArgumentException("The Object you want to instantiate is null or not a GameObject or component.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            EngineHost.suspended++;
            try
            {
                clone = Serialization.CloneHierarchy(source, map);
                clone.name = source.name + "(Clone)";
                clone.transform.SetParent(parent, worldPositionStays);
            }
            finally
            {
                EngineHost.suspended--;
            }
            EngineHost.Refresh(clone);
            return map[original];
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
