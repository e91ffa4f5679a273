// Stand-in for the Unity engine (MonoBehaviour, coroutines): not Unity's code, only what the project calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(routine);
            // Unity runs a coroutine up to its first yield at once.
            if (co.Step())
            {
                lock (coroutines)
                {
                    coroutines.Add(co);
                }
            }
            return co;
        }
    }

    /// <summary>A running coroutine: a stack of enumerators, the top one stepped each frame.</summary>
    public class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
        }

        /// <summary>Advances the coroutine by one frame; false once it has ended.</summary>
        internal bool Step()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    stack.Clear();
                    return false;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                IEnumerator nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    stack.Push(nested);
                    continue;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>A yield instruction that holds its coroutine while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }
}
