/*
 * Tracks, on touch screens, the one touch that belongs to a finger other than the given one, and
 * separately latches whether such a second finger went down over UI. UpdateTouch must run first
 * each frame: it caches Input.touches in _touches and picks _touchIndex, and IsTouchingUp,
 * ProcessTouchingUI and ReleaseTouchingUI all read that cache. The chosen touch's position, phase
 * and finger id are copied into the base-class fields.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient.Base.TouchSystem
{
    public class MobileTouchStrategy : TouchStrategy
    {
        /// <summary>
        /// Snapshot of Input.touches from the last UpdateTouch; null when that frame had zero or
        /// more than two touches.
        /// </summary>
        private Touch[] _touches;
        /// <summary>
        /// Latch set by ProcessTouchingUI and cleared only by ReleaseTouchingUI; it keeps its value
        /// through frames with no touches.
        /// </summary>
        private bool _bTouchingUI = false;

        /// <summary>
        /// Index into _touches of the selected touch, or -1 when none was selected.
        /// </summary>
        private int _touchIndex = -1;

        /// <summary>
        /// 如果buffer 超过了2为无效
        /// </summary>
        /// <param name="fingerId"></param>
        public override void UpdateTouch(int fingerId)
        {  
            // Cleared first so that, after the early return below, the other methods see no touch
            // instead of last frame's.
            _touches = null;
            _touchIndex = -1;

            int touchCount = Input.touchCount;
            if (touchCount > 2 || touchCount == 0)
            {
                return;
            }

            _touches = Input.touches;

            // With one touch, it is taken only if it is not the excluded finger; e.g. fingerId 3
            // and a single touch with id 3 leaves _touchIndex at -1.
            if (touchCount == 1)
            {
                if (_touches[0].fingerId != fingerId)
                {
                    _touchIndex = 0;
                }
            }
            else
            {
                // With two touches, the one whose id differs from fingerId is taken; if neither id
                // matches fingerId, none is chosen.
                if (_touches[0].fingerId == fingerId)
                {
                    _touchIndex = 1;
                }
                else if (_touches[1].fingerId == fingerId)
                {
                    _touchIndex = 0;
                }
            }

            if (_touchIndex > -1)
            {
                Vector2 pos = _touches[_touchIndex].position;
                touchX = pos.x;
                touchY = pos.y;

                touchPhase = (int)_touches[_touchIndex].phase;
                touchFingerId = _touches[_touchIndex].fingerId;
            }
            else
            {
                // No selection: phase and finger id of -1 mark the fields as empty.
                touchX = touchY = 0;
                touchPhase = -1;
                touchFingerId = -1;
            }
        }

        public override bool IsTouchingUp()
        {
            if (_touchIndex == -1)
                return false;

            if (_touches == null)
                return false;

            //是否是操作的finger up?
            if (_touches[_touchIndex].phase != TouchPhase.Ended)
                return false;

            return true;
        }

        /// <summary>
        /// 一旦进入UI区域 就会一直应答UI
        /// 适用于pc ui穿透处理
        /// 这里只处理在同一屏幕的UI穿透
        /// </summary>
        /// <param name="fingerId"></param>
        /// <returns></returns>
        public bool ProcessTouchingUI(int fingerId)
        {
            if (_touches == null || _touches.Length == 0)
            {
                return _bTouchingUI;
            }

            // Only other fingers in their Began phase are tested, so the UI check happens on the
            // frame a finger lands; once the latch is set, the loop stops.
            for (int i = 0; i < _touches.Length; i++)
            {
                Touch touch = _touches[i];
                if (touch.fingerId == fingerId)
                {
                    continue;
                }

                if (touch.phase != TouchPhase.Began)
                {
                    continue;
                }

                if (_bTouchingUI)
                {
                    break;
                }

                _bTouchingUI = IsTouchingOverUI(touch.fingerId);
            }

            return _bTouchingUI;
        }

        public void ReleaseTouchingUI(int fingerId)
        {
            if (_bTouchingUI == false)
            {
                return;
            }

            if (_touches == null || _touches.Length == 0)
            {
                return;
            }

            // Any other finger ending clears the latch, even if it is not the finger that set it.
            for (int i = 0; i < _touches.Length; i++)
            {
                Touch touch = _touches[i];
                if (touch.fingerId == fingerId)
                {
                    continue;
                }

                if (touch.phase != TouchPhase.Ended)
                {
                    continue;
                }

                _bTouchingUI = false;
                break;
            }
        }

        bool IsTouchingOverUI(int fingerId)
        {
            bool isTouching = false;

            // Without an active EventSystem the touch counts as not over UI.
            if (EventSystem.current != null)
            {
                isTouching = EventSystem.current.IsPointerOverGameObject(fingerId);
            }

            return isTouching;
        }
    }
}
