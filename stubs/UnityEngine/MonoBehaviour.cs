// Stand-in for UnityEngine.MonoBehaviour: coroutines run in the frame loop that the host ticks.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool awoken;
        [NonSerialized]
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return FrameLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            FrameLoop.StopCoroutine(routine);
        }

        public void StopAllCoroutines()
        {
            FrameLoop.StopAllCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            StartCoroutine(FrameLoop.InvokeLater(this, methodName, time));
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // This calls a public parameterless constructor and needs the new() constraint;
            // Unity's CreateInstance has no such requirement.
            return new T();
        }
    }
}
