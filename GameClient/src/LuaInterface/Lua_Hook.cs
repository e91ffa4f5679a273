/*
 * Enumerates Unity value types and declares the debug hook delegate, which takes a state pointer
 * and a Lua_Debug by reference.
 */
namespace LuaInterface
{
    public enum LuaValueType
    {
        None,
        Vector3,
        Quaternion,
        Vector2,
        Color,
        Vector4,
        Ray,
        Bounds,
        Touch,
        LayerMask,
        RaycastHit
    }

    public delegate void LuaHook(System.IntPtr L, ref Lua_Debug ar);
}
