/*
 * Maps event names to lists of handlers and calls them synchronously with one string argument. The
 * public add and remove wrappers accept only Action<string>, and the private register and
 * unregister methods store the handlers as Delegate. Those methods reject a null or empty name and
 * a null handler with a warning, and they ignore a second registration of an equal delegate.
 * TriggerEvent walks a list from last to first, so the most recently added listener runs first. A
 * shared static instance is provided, though the constructor stays public.
 */
using System;
using System.Collections.Generic;

namespace GameLoader.Event
{
    /// <summary>
    /// c#事件分发器
    /// </summary>
    public class CSEventDispatcher
    {
        /// <summary>
        /// 登记事件记录
        /// </summary>
        private Dictionary<string, List<Delegate>> eventDict;
        /// <summary>
        /// This is the process-wide dispatcher that callers are expected to share.
        /// </summary>
        public static CSEventDispatcher instance = new CSEventDispatcher();
        /// <summary>
        /// Initializes a new instance of the <see cref="CSEventDispatcher"/> class.
        /// </summary>
        public CSEventDispatcher()
        {
            eventDict = new Dictionary<string, List<Delegate>>(0);
        }

        /// <summary>
        /// 添加事件监听
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="handler">Handler.</param>
        public void AddEventListener(string eventName, Action<string> handler)
        {
            RegisterEventListener(eventName, handler);
        }

        /// <summary>
        /// 登记事件
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="handler"></param>
        private void RegisterEventListener(string eventName, Delegate handler)
        {

            if (string.IsNullOrEmpty(eventName) || handler == null)
            {
                GameLog.instance.Warin(string.Format("传入参数错误 eventName:{0},handler:{1}，无法注册事件", eventName, handler));
                return;
            }
            if (eventDict.ContainsKey(eventName))
            {
                List<Delegate> handlerList = eventDict[eventName];
                // Delegate equality compares target and method, so adding the same method of the
                // same object again only logs a warning.
                if (!handlerList.Contains(handler))
                {
                    handlerList.Add(handler);
                }
                else
                {
                    GameLog.instance.Warin(string.Format("重复注册事件 eventName:{0}!", eventName));
                }
            }
            else
            {
                // A new name gets a list sized for its single first handler.
                eventDict.Add(eventName, new List<Delegate>(1) { handler });
            }
        }

        /// <summary>
        /// 移除事件监听
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="handler">Handler.</param>
        public void RemoveEventListener(string eventName, Action<string> handler)
        {
            UnRegisterEventListener(eventName, handler);
        }

        /// <summary>
        /// 移除事件的登记
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="handler">Handler.</param>
        private void UnRegisterEventListener(string eventName, Delegate handler)
        {

            if (string.IsNullOrEmpty(eventName) || handler == null)
            {
                GameLog.instance.Warin(string.Format("event param error with eventName:{0},handler:{1}", eventName, handler));
                return;
            }
            // Removing from an unknown name, or removing a handler that was never added, does
            // nothing. A list that becomes empty stays in the dictionary under its name.
            if (eventDict.ContainsKey(eventName))
            {
                List<Delegate> handlerList = eventDict[eventName];
                if (handlerList.Contains(handler))
                {
                    handlerList.Remove(handler);
                }
            }
        }

        /// <summary>
        /// 事件派发器
        /// </summary>
        /// <param name="eventName">事件名称</param>
        /// <param name="argA">参数A</param>
        public void TriggerEvent(string eventName, string argA)
        {
            // Unlike registration, this method does not check eventName; Dictionary.ContainsKey
            // throws ArgumentNullException for null.
            if (eventDict.ContainsKey(eventName))
            {
                List<Delegate> handlerList = eventDict[eventName];
                // Walking by index from the end means a handler that removes itself shifts only
                // entries already visited. For example, with three handlers, indices 2, 1 and 0
                // run. A handler added during the loop is appended past the start index and waits
                // for the next trigger.
                int i = handlerList.Count - 1;
                while (i >= 0)
                {
                    // The as cast yields null for any stored delegate that is not Action<string>,
                    // and that entry is skipped.
                    Action<string> callback = (handlerList[i] as Action<string>);
                    if (callback != null)
                        callback(argA);
                    i--;
                }
            }
        }
    }
}
