/*
 * Gives UI canvases and renderers increasing sorting orders so that later agents draw on top of
 * earlier ones. RebuildAll only raises a static flag. The next LateUpdate of any active agent
 * clears the flag and runs DoRebuildAll, so several requests in one frame cause a single rebuild.
 * DoRebuildAll walks the active agents under uiRoot2 and then under uiRoot, and each Refresh takes
 * the next value of the shared static counter. An agent that found a Canvas in Awake writes the
 * order to that canvas; any other agent writes it to every active Renderer beneath it.
 */
namespace GameClient.Base.ExtendComponent
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using GameLoader;
    using GameUI.Components;

    /// <summary>
    /// 根据UGUI和NGUI的渲染系统
    /// 更新深度
    /// </summary>
    public class SortOrderedRenderAgent : MonoBehaviour
    {
        /// <summary>
        /// Shared counter handed out by Refresh; DoRebuildAll resets it to 0 before each root is
        /// walked.
        /// </summary>
        private static int _order = 0;
        private static bool _refreshAllFlag = false;

        /// <summary>
        /// Each pool gets a callback that empties a list, so one borrowed list can be refilled by
        /// GetComponentsInChildren and handed back.
        /// </summary>
        private static JChildrenComponentsPool<List<Renderer>> _rendererListPool = new JChildrenComponentsPool<List<Renderer>>(null, l => { l.Clear(); });
        private static JChildrenComponentsPool<List<SortOrderedRenderAgent>> _agentListPool = new JChildrenComponentsPool<List<SortOrderedRenderAgent>>(null, l => { l.Clear(); });
        private static JChildrenComponentsPool<List<Canvas>> _canvasListPool = new JChildrenComponentsPool<List<Canvas>>(null, l => { l.Clear(); });
        private static JChildrenComponentsPool<List<GraphicRaycaster>> _raycasterListPool = new JChildrenComponentsPool<List<GraphicRaycaster>>(null, l => { l.Clear(); });

        /// <summary>
        /// Both roots are set from outside the class. While uiRoot is null, DoRebuildAll returns
        /// without changing any order.
        /// </summary>
        public static GameObject uiRoot;
        public static GameObject uiRoot2;

        /// <summary>
        /// debug
        /// </summary>
        public string agentName = string.Empty;
        /// <summary>
        /// Holds the value given by the most recent Refresh, which is this agent's position in its
        /// root's walk.
        /// </summary>
        public int order = 0;

        /// <summary>
        /// When true, Refresh logs each renderer's name and its new sortingOrder.
        /// </summary>
        public bool isTraceLog = false;
        public bool canProfiler = false;

        private Canvas _canvas;
        private GraphicRaycaster _raycaster;

        protected void Awake()
        {
            var canvasList = _canvasListPool.Get();

            // The true argument includes inactive children and this object itself, so a Canvas on
            // the agent's own GameObject is found too.
            this.GetComponentsInChildren<Canvas>(true, canvasList);

            if (canvasList.Count > 0)
            {
                _canvas = canvasList[0];

                // This expects a GraphicRaycaster somewhere under the agent whenever a Canvas is
                // found, because the first element is read without a count check.
                var raycasterList = _raycasterListPool.Get();
                this.GetComponentsInChildren<GraphicRaycaster>(true, raycasterList);
                _raycaster = raycasterList[0];
                _raycasterListPool.Release(raycasterList);
            }
            _canvasListPool.Release(canvasList);
        }

        protected void OnDestroy()
        {
            _canvas = null;
            _raycaster = null;
        }

        protected void LateUpdate()
        {
            // The flag is static, so whichever agent runs LateUpdate first in the frame performs
            // the rebuild for all of them.
            if (_refreshAllFlag)
            {
                _refreshAllFlag = false;

                DoRebuildAll();
            }
        }

        private void Refresh()
        {
            // Post-increment: the first agent refreshed after a reset gets 0, the next gets 1, and
            // so on.
            order = _order++;

            if (_canvas != null)
            {
                // overrideSorting has to be on, or a nested canvas ignores its own sortingOrder
                // and sorts with its parent.
                if (!_canvas.overrideSorting)
                {
                    _canvas.overrideSorting = true;
                }

                if (_canvas.sortingOrder != order)
                {
                    _canvas.sortingOrder = order;
                }
            }
            else
            {
                var rendererList = _rendererListPool.Get();
                // The false argument skips inactive renderers. All renderers under this agent,
                // including those under nested agents, get the same order.
                this.GetComponentsInChildren<Renderer>(false, rendererList);

                for (var i = 0; i < rendererList.Count; ++i)
                {
                    rendererList[i].sortingOrder = order;
                    if (isTraceLog)
                    {
                        GameLog.instance.Info(string.Format("i={0},goName={1},sortingOrder={2}", i, rendererList[i].gameObject.name, rendererList[i].sortingOrder));
                    }
                }

                _rendererListPool.Release(rendererList);
            }
        }

        public static void RebuildAll()
        {
            _refreshAllFlag = true;
        }

        private static void DoRebuildAll()
        {
            if (uiRoot == null)
            {
                return;
            }

            // Both roots count from 0, so agents under uiRoot2 and agents under uiRoot receive
            // overlapping order values.
            _order = 0;

            var agentList = _agentListPool.Get();
            uiRoot2.GetComponentsInChildren<SortOrderedRenderAgent>(false, agentList);
            for (var i = 0; i < agentList.Count; ++i)
            {
                agentList[i].Refresh();
            }
            _agentListPool.Release(agentList);

            _order = 0;
            agentList = _agentListPool.Get();
            uiRoot.GetComponentsInChildren<SortOrderedRenderAgent>(false, agentList);
            for (var i = 0; i < agentList.Count; ++i)
            {
                agentList[i].Refresh();
            }
            _agentListPool.Release(agentList);
        }
    }
}
