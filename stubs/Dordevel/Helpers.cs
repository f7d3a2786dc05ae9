// Replacement for the maker's SDK (Dordevel.Helpers): singletons, concrete events, cached waits, editor attributes and extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Dordevel.Helpers.Singletons
{
    public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        private static T instance;

        public static T Instance => instance;
        public static bool IsInstanced => instance;

        // False keeps the object over scene loads.
        protected virtual bool Destroyable => false;

        // A second instance destroys its object and leaves the first one in place.
        protected virtual void Awake()
        {
            if (instance && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = (T)this;
            if (!Destroyable)
                DontDestroyOnLoad(gameObject);
        }
    }

    public abstract class SingletonScriptableObject<T> : ScriptableObject where T : SingletonScriptableObject<T>
    {
        private static T instance;

        // The asset is Resources/<type name>.
        public static T Instance => instance ? instance : instance = Resources.Load<T>(typeof(T).Name);
    }
}

namespace Dordevel.Helpers.Events
{
    public class UnityEventConcrete<T0> : UnityEvent<T0> { }
    public class UnityEventConcrete<T0, T1> : UnityEvent<T0, T1> { }
    public class UnityEventConcrete<T0, T1, T2> : UnityEvent<T0, T1, T2> { }
    public class UnityEventString : UnityEvent<string> { }
    public class UnityEventBool : UnityEvent<bool> { }
}

namespace Dordevel.Helpers
{
    public static class WaitFor
    {
        public static readonly WaitForSeconds Second = new WaitForSeconds(1f);
        public static readonly WaitForFixedUpdate FixedUpdate = new WaitForFixedUpdate();
    }
}

namespace Dordevel.Helpers.Attributes
{
    // Inspector hints; they change nothing at run time.
    public sealed class ReadOnlyAttribute : Attribute
    {
        public ReadOnlyAttribute() { }
        public ReadOnlyAttribute(string label, bool always, string conditionField, int conditionValue, bool equal) { }
    }

    public sealed class TagAttribute : Attribute { }
}

namespace Dordevel.Helpers.Common
{
}

namespace Dordevel.Helpers.Extensions
{
    public static class Extensions
    {
        public static T GetRandom<T>(this IReadOnlyList<T> list) => list[Random.Range(0, list.Count)];

        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static int Mod(this int value, int modulus) => (value % modulus + modulus) % modulus;

        public static void SetNamePostfix(this Object target, string postfix) =>
            target.name = $"{target.name.Replace("(Clone)", string.Empty)}_{postfix}";

        // The children's components, cloning the first one until the index exists.
        public static T GetChildOrClone<T>(this Transform parent, int index, ref List<T> list) where T : Component
        {
            list ??= parent.Cast<Transform>().Select(child => child.GetComponent<T>()).Where(component => component != null).ToList();
            while (list.Count <= index)
                list.Add(Object.Instantiate(list[0], parent));
            return list[index];
        }
    }
}
