/*
 * Forwards per-frame Update and LateUpdate calls to two multicast callback chains held by the
 * shared static instance. Callers add or remove handlers with the Register/Remove pairs. Each tick
 * method invokes its whole chain and sends any exception to GameLog, so one throwing handler skips
 * the rest of that chain for the frame without reaching the caller. OnApplicationQuit drops both
 * chains.
 */
using UnityEngine.Events;

namespace GameLoader
{
    /// <summary>
    /// updat委托集
    /// </summary>
    public class DelegateMgr
    {
        private UnityAction onUpdate;
        private UnityAction onLateUpdate;
        public static DelegateMgr instance = new DelegateMgr();
        public bool canProfiler;

        public void Update()
        {
            try
            {
                if (onUpdate != null)
                {
                    onUpdate();
                }
            }
            catch (System.Exception ex)
            {
                GameLog.instance.Except(ex);
            }
        }

        public void LateUpdate()
        {
            try
            {
                if (onLateUpdate != null)
                {
                    onLateUpdate();
                }
            }
            catch (System.Exception ex)
            {
                GameLog.instance.Except(ex);
            }
        }

        public void OnApplicationQuit()
        {
            onUpdate = null;
            onLateUpdate = null;
        }

        public void RegisterUpdate(UnityAction function)
        {
            // Using += on a null field creates the delegate. Registering the same method twice
            // makes it run twice per tick, and one matching Remove call takes out only the last
            // occurrence.
            onUpdate += function;
        }

        public void RemoveUpdate(UnityAction function)
        {
            onUpdate -= function;
        }

        public void RegisterLateUpdate(UnityAction function)
        {
            onLateUpdate += function;
        }

        public void RemoveLateUpdate(UnityAction function)
        {
            onLateUpdate -= function;
        }
    }
}
