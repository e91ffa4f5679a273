/*
 * Camera post effect that plays a single expanding ripple. Init builds the material through a
 * supplied shader loader and leaves the component disabled. Restart resets the radius and enables
 * the component. Each rendered frame then grows the radius until the ring is past the screen, and
 * the component disables itself.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Camera))]
public class Ripple : MonoBehaviour {

    private Material _RippleMat;

    public Vector2 _Center = new Vector2(0.5f, 0.5f);
    public float _WidthScale = 1f;
    public float _Speed = 0.5f;
    public float _Frequency = 35f;
    public float _Amplitude = 0.04f;
    public float _Breadth = 0.6f;
    private float _Radius = 0.50f;
    private bool _CanUse = false;

    public void Init(Func<string, UnityEngine.Object> GetShader)
    {
        if (SystemInfo.supportsImageEffects)
        {
            var shader = (UnityEngine.Shader)GetShader("Shader$PostProcess$Ripple");
            if(shader!=null && shader.isSupported)
            {
                _RippleMat = new Material(shader);
                _RippleMat.hideFlags = HideFlags.DontSave;
                _CanUse = true;
            }
        }
        // The component is disabled even on success, and Unity calls OnRenderImage only on enabled
        // components, so nothing renders until Restart.
        this.enabled = false;
    }
    void OnDestroy()
    {
        Destroy(_RippleMat);
    }
    public void Restart()
    {
        // Without a usable material, Restart does nothing.
        if (_CanUse)
        {
            _Radius = 0.0f;
            this.enabled = true;
        }
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (_RippleMat != null && this.enabled)
        {
            _Radius = _Radius + _Speed * Time.deltaTime;

            float scaling = (float)src.width / src.height / _WidthScale;

            src.filterMode = FilterMode.Bilinear;
            src.wrapMode = TextureWrapMode.Clamp;
            _RippleMat.SetVector("_Center", _Center);
            _RippleMat.SetFloat("_WidthScale", scaling);
            // The time phase is wrapped to 0..2π, which keeps the value small as play time grows.
            _RippleMat.SetVector("_Phase", new Vector2(-_Frequency / _Speed, _Frequency * Time.timeSinceLevelLoad % (2 * Mathf.PI)));
            _RippleMat.SetVector("_Amplitude", new Vector3(_Radius, 2f / _Breadth, _Amplitude));
            Graphics.Blit(src, dest, _RippleMat);

            // On a 16:9 screen, scaling is about 1.78, so the limit is about 2.04 + 0.3 = 2.34. At
            // the default speed of 0.5, that is reached after about 4.7 seconds.
            if (_Radius > Mathf.Sqrt(1f + scaling * scaling) + _Breadth / 2f)
            {
                this.enabled = false;
            }
        }
    }
}
