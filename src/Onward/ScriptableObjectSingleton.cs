using UnityEngine;

namespace Onward
{
    public abstract class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // Unity's overloaded bool test also treats a destroyed asset as missing, so it is
                // loaded again on next access.
                if (!instance)
                {
                    // Load all scriptable objects of type T in the Singletons resource folder and take the first
                    instance = Resources.LoadAll("Singletons", typeof(T))[0] as T;
                }

                return instance;
            }
        }
    }
}
