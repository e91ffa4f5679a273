/*
 * Base for per-platform touch readers: UpdateTouch fills the public position, phase and finger
 * fields, where -1 in phase or finger id means no touch.
 */
using UnityEngine;

namespace GameClient.Base.TouchSystem
{
    public abstract class TouchStrategy
    {
        public float touchX;
        public float touchY;

        public int touchPhase = -1;
        public int touchFingerId = -1;

        public abstract void UpdateTouch(int fingerId);

        public abstract bool IsTouchingUp();
    }
}
