/*
 * Reports the right mouse button as a touch on desktop: while it is held, the cursor position
 * fills touchX and touchY, otherwise they and touchPhase reset. The fingerId argument is ignored
 * and touchFingerId is never set.
 */
using UnityEngine;

namespace GameClient.Base.TouchSystem
{
    public class PCTouchStrategy : TouchStrategy
    {
        public override void UpdateTouch(int fingerId)
        {
            if (Input.GetMouseButton(1))
            {
                Vector3 pos = Input.mousePosition;
                this.touchX = pos.x;
                this.touchY = pos.y;

                // While the button is held, the phase is always reported as Began.
                this.touchPhase = (int)TouchPhase.Began;
            }
            else
            {
                this.touchX = this.touchY = 0;
                this.touchPhase = -1;
            }
        }

        public override bool IsTouchingUp()
        {
            // True only in the frame the button is released.
            return Input.GetMouseButtonUp(1);
        }
    }
}
