namespace GameUI.Components
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Pool of scratch lists for GetComponentsInChildren: Get reuses a released one or makes a new
    /// one, and onGet/onRelease (either may be null) run on each one handed out or given back.
    /// </summary>
    public class JChildrenComponentsPool<T> where T : new()
    {
        private Stack<T> pool = new Stack<T>();
        private Action<T> onGet;
        private Action<T> onRelease;

        public JChildrenComponentsPool(Action<T> onGet, Action<T> onRelease)
        {
            this.onGet = onGet;
            this.onRelease = onRelease;
        }

        public T Get()
        {
            T item = pool.Count > 0 ? pool.Pop() : new T();
            if (onGet != null)
            {
                onGet(item);
            }
            return item;
        }

        public void Release(T item)
        {
            if (onRelease != null)
            {
                onRelease(item);
            }
            pool.Push(item);
        }
    }
}
