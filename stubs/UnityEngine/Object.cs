// Stand-in for the Unity engine (UnityEngine.Object): not Unity's code, only what the project calls.
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }
        internal bool destroyed;

        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.OnDestroyed();
        }

        public static void DestroyImmediate(Object obj)
        {
            Destroy(obj);
        }

        /// <summary>Marks the object destroyed; GameObject and Component extend this.</summary>
        internal virtual void OnDestroyed()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>The original itself: what Resources.Load gives here holds no state to copy.</summary>
        public static Object Instantiate(Object original)
        {
            return original;
        }

        public override string ToString()
        {
            return name ?? GetType().Name;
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

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public enum HideFlags
    {
        DontSave = 52,
    }
}
