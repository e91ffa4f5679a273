/*
 * Camera post effect that blurs the image radially around _Center in three blits. The frame is
 * shrunk to a quarter size, blurred there, and then combined with the full-size source. Init must
 * find all three shaders by name, and the materials it builds are reused by every pass in
 * OnRenderImage. With ExecuteInEditMode, the effect also runs in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class RadicalBlur : MonoBehaviour {

    private Material _Downsample;
    private Material _RadicalBlur;
    private Material _Combine;

    /// <summary>
    /// The public fields are read on every render, so a change applies from the next frame.
    /// </summary>
    public Vector2 _Center = new Vector2(0.5f, 0.5f);
    public float _WidthScale = 1f;
    public float _Start = 0.05f;
    public float _End = 0.45f;
    public float _Step = 0.005f;

    void Start()
    {
        Init();
    }

    public bool Init()
    {
        if (SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures)
        {
            UnityEngine.Shader sampleShader = Shader.Find("BRABEREL/PostProcess/Downsample4x");
            UnityEngine.Shader blurShader = Shader.Find("BRABEREL/PostProcess/RadicalBlur");
            UnityEngine.Shader combineShader = Shader.Find("BRABEREL/PostProcess/RadicalCombine");
            // Shader.Find returns null for a shader left out of the build: that counts as unsupported.
            if (sampleShader != null && sampleShader.isSupported && blurShader != null && blurShader.isSupported && combineShader != null && combineShader.isSupported)
            {
                _Downsample = new Material(sampleShader);
                _Downsample.hideFlags = HideFlags.DontSave;
                _RadicalBlur = new Material(blurShader);
                _RadicalBlur.hideFlags = HideFlags.DontSave;
                _Combine = new Material(combineShader);
                _Combine.hideFlags = HideFlags.DontSave;
                return true;
            }
            else
                return false;
        }
        else
            return false;
    }

    // DontSave materials outlive the component unless destroyed; edit mode allows only DestroyImmediate.
    void OnDestroy()
    {
        DestroyImmediate(_Downsample);
        DestroyImmediate(_RadicalBlur);
        DestroyImmediate(_Combine);
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // Without the materials (Init returned false) the image passes through unblurred.
        if (_Downsample == null)
        {
            Graphics.Blit(src, dest);
            return;
        }
        // Quarter-size buffers cut the cost of the blur pass; 1920x1080 gives 480x270.
        int sw = src.width / 4;
        int sh = src.height / 4;
        // The aspect ratio is divided by _WidthScale, so 1920x1080 with the default 1 gives about
        // 1.78.
        float scaling = (float)src.width / src.height / _WidthScale;

        // Temporary textures come from Unity's pool and are handed back at the end of the method
        // every frame.
        RenderTexture tmpBuffer1 = RenderTexture.GetTemporary(sw, sh, 0);
        RenderTexture tmpBuffer2 = RenderTexture.GetTemporary(sw, sw, 0);

        src.filterMode = FilterMode.Bilinear;
        src.wrapMode = TextureWrapMode.Clamp;
        // _Offset is one texel of the full-size source: 1/(480*4) = 1/1920 for a width of 1920.
        _Downsample.SetVector("_Offset", new Vector2(1f / (sw * 4f), 1f / (sh * 4f)));
        tmpBuffer1.DiscardContents();
        Graphics.Blit(src, tmpBuffer1, _Downsample);

        tmpBuffer1.filterMode = FilterMode.Bilinear;
        tmpBuffer1.wrapMode = TextureWrapMode.Clamp;
        _RadicalBlur.SetVector("_Center", _Center);
        _RadicalBlur.SetFloat("_WidthScale", scaling);
        // This packs the map d -> (d - _Start)/(_End - _Start) as a scale and an offset. The
        // defaults give (2.5, -0.125), which maps 0.05 to 0 and 0.45 to 1, and _End has to differ
        // from _Start.
        _RadicalBlur.SetVector("_Vary", new Vector2(1f / (_End - _Start), _Start / (_Start - _End)));
        _RadicalBlur.SetFloat("_Step", _Step);
        tmpBuffer2.DiscardContents();
        Graphics.Blit(tmpBuffer1, tmpBuffer2, _RadicalBlur);

        // The source is switched to point sampling for the full-size combine pass, after the
        // bilinear downsample.
        src.filterMode = FilterMode.Point;
        src.wrapMode = TextureWrapMode.Clamp;
        tmpBuffer2.filterMode = FilterMode.Bilinear;
        tmpBuffer2.wrapMode = TextureWrapMode.Clamp;
        // The blurred quarter-size image is bound as _Blur while src is the blit input, so the
        // combine pass reads both.
        _Combine.SetTexture("_Blur", tmpBuffer2);
        _Combine.SetVector("_Center", _Center);
        _Combine.SetFloat("_WidthScale", scaling);
        _Combine.SetVector("_Vary", new Vector2(1f / (_End - _Start), _Start / (_Start - _End)));
        Graphics.Blit(src, dest, _Combine);

        RenderTexture.ReleaseTemporary(tmpBuffer1);
        RenderTexture.ReleaseTemporary(tmpBuffer2);
    }
}
