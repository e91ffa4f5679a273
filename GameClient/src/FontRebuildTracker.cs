/*
 * Loads the default UI font from Resources, pre-renders a character list read from a text asset
 * into its texture, and exposes the font through the static DefaultFont.
 */
using UnityEngine;
public class FontRebuildTracker : MonoBehaviour
{
    private static Font font;
    private const string FontPath = "Font/cn/MicrosoftYaHei_unicode";
    private const string CharsPath = "Font/cn/charactes";
    public static Font DefaultFont { get {return font;} }
    void Awake()
    {
        if (generateChars == null)
        {
            TextAsset textChars = Resources.Load(CharsPath) as TextAsset;
            if (textChars != null)
            {
                generateChars = textChars.ToString();
                // Only the text is kept, so the asset is unloaded right after reading.
                Resources.UnloadAsset(textChars);
            }
        }
        font = Resources.Load(FontPath) as Font;
        if (font != null)
        {
            if (generateChars != null) font.RequestCharactersInTexture(generateChars);
        }
    }
    private string generateChars = null;
}
