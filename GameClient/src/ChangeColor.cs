/*
 * Applies a full-screen hue, saturation, value and contrast adjustment to the camera it sits on.
 * Init builds a material from a shader fetched through the shared GetShader delegate or, when none
 * is set, looked up by name. OnRenderImage then pushes the four slider values into that material
 * each frame and blits through it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ChangeColor : MonoBehaviour
{
    /// <summary>
    /// Static, so one loader serves every instance; it has to be assigned before Start runs to be
    /// used.
    /// </summary>
    public static Func<string, UnityEngine.Object> GetShader;

    [RangeAttribute(-0.5f, 0.5f)]
    public float _Hue;
    [RangeAttribute(-0.5f, 0.5f)]
    public float _Saturation;
    [RangeAttribute(-0.5f, 0.5f)]
    public float _Value;
    [RangeAttribute(-0.5f, 0.5f)]
    public float _Contrast;

    private Material _ChangeColor;
    private string changeColorShaderPath = "Shader$PostProcess$ChangeColor.u";
    void Start()
    {
        Init();
    }

    public bool Init()
    {
        if (SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures)
        {
            UnityEngine.Shader changeColor = null;
            if (GetShader != null)
            {
                changeColor = (UnityEngine.Shader)GetShader(changeColorShaderPath);
            }
            else
            {
                changeColor = Shader.Find("BRABEREL/PostProcess/ChangeColor");
            }


            // If the shader is missing or cannot run, _ChangeColor stays null and OnRenderImage
            // does no work.
            if (changeColor != null && changeColor.isSupported)
            {
                _ChangeColor = new Material(changeColor);
                _ChangeColor.hideFlags = HideFlags.DontSave;
                return true;
            }
            else
                return false;
        }
        else
            return false;
    }

    // A DontSave material outlives the component unless it is destroyed.
    void OnDestroy()
    {
        Destroy(_ChangeColor);
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (_ChangeColor != null)
        {
            src.filterMode = FilterMode.Point;
            src.wrapMode = TextureWrapMode.Clamp;
            // The slider range -0.5..0.5 becomes -3..3 here, so a slider value of 0.25 sends 1.5.
            _ChangeColor.SetFloat("_Hue", _Hue * 6);
            _ChangeColor.SetFloat("_Saturation", _Saturation);
            _ChangeColor.SetFloat("_Value", _Value);
            // Contrast is sent as a factor around 1: the range -0.5..0.5 becomes 0.5..1.5, and a
            // slider value of 0 sends 1.
            _ChangeColor.SetFloat("_Contrast", _Contrast + 1);
            Graphics.Blit(src, dest, _ChangeColor);
        }
    }
}
